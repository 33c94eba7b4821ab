using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CaldaNix.Internal
{
    internal class TalvovikUtil
    {
        private static long lastTransactionId = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// A new id on every call, counting up from the start time in milliseconds.
        /// </summary>
        public static long CreateTransactionId()
        {
            return Interlocked.Increment(ref lastTransactionId);
        }

        /// <summary>
        /// The client UUID is the MD5 of the device id, as 32 hex digits, so one device keeps one
        /// UUID.
        /// </summary>
        public static string CreateClientUuid(string udid)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(udid ?? ""));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Builds "base/path?k=v&amp;k2=v2"; values are escaped, null values sent empty.
        /// </summary>
        public class Uri
        {
            private StringBuilder path;
            private StringBuilder query = new StringBuilder();

            public Uri(string baseUri)
            {
                path = new StringBuilder(baseUri ?? "");
            }

            public void AddPath(string segment)
            {
                if (path.Length == 0 || path[path.Length - 1] != '/')
                {
                    path.Append('/');
                }
                path.Append(segment);
            }

            public void AddQueryString(string key, string value)
            {
                query.Append(query.Length == 0 ? "?" : "&");
                query.Append(System.Uri.EscapeDataString(key)).Append('=').Append(System.Uri.EscapeDataString(value ?? ""));
            }

            public override string ToString()
            {
                return path.ToString() + query.ToString();
            }
        }
    }
}
