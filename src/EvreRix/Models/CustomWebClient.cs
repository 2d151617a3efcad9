/*
 * Subclass of WebClient that applies Timeout to every request it creates, and for HTTP requests
 * also to stream reads and writes.
 */
using System;
using System.Net;

namespace EvreRix.Models
{
    public class CustomWebClient : WebClient
    {
        public TimeSpan Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            if (w == null) return null;
            // The double is cut down to whole milliseconds, so a Timeout of 5 seconds becomes
            // 5000.
            int timeout = (int) Timeout.TotalMilliseconds;
            w.Timeout = timeout;

            if (w is HttpWebRequest webRequest)
                webRequest.ReadWriteTimeout = timeout;
            return w;
        }
    }
}
