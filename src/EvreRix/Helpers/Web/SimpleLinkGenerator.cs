/*
 * Asks the server API for a simple link to a path in a storage container. It posts a GetSimpleLink
 * command as UTF-8 JSON through one shared WebClient and returns the response's value field when
 * its success flag is true. A false flag, a missing response, or any failure in the request or in
 * reading the response yields null, with exceptions passed to App.ExceptErrorDebug.
 */
using Newtonsoft.Json;
using SharedSources;
using System;
using System.Net;

namespace EvreRix.Helpers.Web
{
    internal class SimpleLinkGenerator
    {
        private static readonly WebClient webClient = new WebClient();
        private static readonly string url = PublicConstants.Dornezo_ServerApi_URL;

        public static string GenerateSimpleLink(string container, string path)
        {
            try
            {
                var commandDataObject = new
                {
                    ExecuteCommand = "GetSimpleLink",
                    data = new
                    {
                        api_key = PublicConstants.API_KEY_GET_SIMPLE_LINK,
                        container = container,
                        path = path
                    }
                };

                var requestJson = JsonConvert.SerializeObject(commandDataObject);

                // Headers are cleared first because the WebClient is shared across calls and would
                // otherwise keep earlier headers.
                webClient.Headers.Clear();
                webClient.Headers.Add("Content-Type", "application/json");
                webClient.Encoding = System.Text.Encoding.UTF8;
                var responseBody = webClient.UploadString(url, requestJson);

                if (responseBody != null)
                {
                    dynamic tmpResp = JsonConvert.DeserializeObject(responseBody);
                    if (tmpResp.success)
                    {
                        return tmpResp.value;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception er)
            {
                App.ExceptErrorDebug(er);
            }

            return null;
        }
    }
}
