// Stand-in for Best HTTP (the HTTP client asset): the response (status, body, streamed fragments) and the
// credentials a request authenticates with (Basic sent at once; otherwise answered to the server's challenge).
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        List<byte[]> _fragments;
        string _text;

        internal HTTPResponse(int statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300 || StatusCode == 304; } }
        /// <summary>The body (null when the request streams).</summary>
        public byte[] Data { get; internal set; }
        public string DataAsText { get { return Data == null ? null : _text ?? (_text = Encoding.UTF8.GetString(Data)); } }
        /// <summary>True in the last callback of a streaming request.</summary>
        public bool IsStreamingFinished { get; private set; }

        internal void SetFragments(byte[][] fragments, bool last)
        {
            _fragments = fragments == null ? null : new List<byte[]>(fragments);
            IsStreamingFinished = last;
        }

        /// <summary>The fragments that arrived since the last callback; null when there are none.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            var fragments = _fragments;
            _fragments = null;
            return fragments != null && fragments.Count > 0 ? fragments : null;
        }
    }
}

namespace BestHTTP.Authentication
{
    public class Credentials
    {
        public Credentials(string userName, string password) : this(AuthenticationTypes.Unknown, userName, password) { }

        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            Type = type;
            UserName = userName;
            Password = password;
        }

        public AuthenticationTypes Type { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }
}
