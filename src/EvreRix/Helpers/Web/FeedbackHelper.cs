/*
 * Posts a support message and reply address to the public server API as a JSON command; any
 * failure is logged and swallowed, so callers never see an exception and get no result.
 */
using System;
using System.Net;
using EvreRix.Models;
using EvreRix.Models.DornezoServerApi;
using System.Runtime.Serialization.Json;
using System.Text;
using EvreRix.Models.SignIn;
using SharedSources;
using Newtonsoft.Json;

namespace EvreRix.Helpers.Web
{
    public class FeedbackHelper
    {
        /// <summary>
        /// One WebClient is shared by every call; headers are cleared and set anew each time.
        /// </summary>
        private static readonly WebClient webClient = new WebClient();
        private static readonly string url = "https://www.vendor.example/ServerApi/ApiPublic";

        public static void Send(string replyTo, string message)
        {
            try
            {
                webClient.Headers.Clear();
                webClient.Headers.Add("Content-Type", "application/json");
                webClient.Encoding = System.Text.Encoding.UTF8;
                
                // JsonConvert.ToString quotes and escapes each value and null becomes an empty
                // string, so a message a"b is sent as "a\"b".
                string jsonCanonicalArray =
                      "{\"cmd\":" +
                      "\"SendSupportMessagePublic\"," +
                      "\"value\":{\"message\":" + JsonConvert.ToString(message ?? "") + ",\"replyTo\":" + JsonConvert.ToString(replyTo ?? "") + "}}";

                webClient.UploadString(new Uri(url),jsonCanonicalArray);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

    }
}
