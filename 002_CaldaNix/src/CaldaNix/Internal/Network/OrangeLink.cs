using System;
using System.IO;
using System.Net;
using System.Threading;

namespace CaldaNix.Internal.Network
{
    /// <summary>
    /// One request to the launch server: the message bytes go out as the body of an HTTP POST to
    /// the address given to Init, and the answer's body is the answer message. The request runs on
    /// a worker thread; callers poll IsDone each frame. A failed request never becomes done, so
    /// the caller's timeout reports it.
    /// </summary>
    public class OrangeLink
    {
        private static string serverAddress;
        private static int generation;

        private volatile bool isDone;
        private byte[] bytes;

        public static void Init(string address)
        {
            serverAddress = address;
        }

        /// <summary>
        /// Drops the requests in flight: their answers are no longer taken.
        /// </summary>
        public static void Close()
        {
            Interlocked.Increment(ref generation);
        }

        /// <summary>
        /// isHeartbeat marks the heartbeat; the third flag is false at every caller and has no use
        /// here.
        /// </summary>
        public OrangeLink(byte[] data, bool isHeartbeat, bool reserved)
        {
            string address = serverAddress;
            int sent = generation;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
                    request.Method = "POST";
                    request.ContentType = "application/octet-stream";
                    request.Proxy = null;
                    using (Stream body = request.GetRequestStream())
                    {
                        body.Write(data, 0, data.Length);
                    }
                    using (WebResponse response = request.GetResponse())
                    using (Stream answer = response.GetResponseStream())
                    {
                        MemoryStream ms = new MemoryStream();
                        answer.CopyTo(ms);
                        if (sent == generation)
                        {
                            bytes = ms.ToArray();
                            isDone = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    OrangeLog.Error(address + ": " + e.Message, this);
                }
            });
        }

        public bool IsDone
        {
            get { return isDone; }
        }

        public byte[] Bytes
        {
            get { return bytes; }
        }
    }
}
