/*
 * Signs a dealer in by posting the GetDealerPerson command with the caller's request to the public
 * server API and mapping the reply to a PersonSignResponse. It also checks connectivity by opening
 * the same address.
 */
using System;
using System.Net;
using EvreRix.Models;
using EvreRix.Models.SignIn;
using EvreRix.Models.DornezoServerApi;

namespace EvreRix.Helpers.Web {
    internal class SignInHelper {
        private const string SIGN_IN_URL = "https://www.vendor.example/ServerApi/ApiPublic";
        private const string SIGN_IN_API_COMMAND = "GetDealerPerson";

        private static readonly WebClient webClient = new WebClient();

        /// <summary>
        /// Returns null when the call throws or the reply is null. A reply with success false
        /// becomes a new response carrying the server message; otherwise the reply's value is
        /// returned with success set true. A successful reply without a value throws inside the try
        /// and also yields null.
        /// </summary>
        public static PersonSignResponse DoDealerSignIn(PersonSignInRequest personSignInRequest) {
            PersonSignResponse resultResponse = null;
            try
            {
                var jsonRequest = JSONSerializer<SignInRequest>.Serialize(new SignInRequest
                {
                    cmd = SIGN_IN_API_COMMAND,
                    value = personSignInRequest
                });

                webClient.Headers.Clear();
                webClient.Headers.Add("Content-Type", "application/json");
                webClient.Encoding = System.Text.Encoding.UTF8;

                var responseData = webClient.UploadString(new Uri(SIGN_IN_URL), jsonRequest);
                if (responseData != null) {
                    var response = JSONSerializer<Response>.Deserialize(responseData);
                    if (!response.success) {
                        resultResponse = new PersonSignResponse {
                            success = false,
                            errorMessage = response.message
                        };
                    } else {
                        resultResponse = response.value;
                        resultResponse.success = true;
                    }
                }
            }
            catch(Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
            return resultResponse;
        }

        /// <summary>
        /// True only if a stream to the sign-in address opens within three seconds; any exception,
        /// including a timeout or an HTTP error status, gives false.
        /// </summary>
        public static bool HaveInternetConnection() {
            try
            {
                using (var client = new CustomWebClient())
                {
                    client.Timeout = new TimeSpan(0,0,3);
                    using (client.OpenRead(SIGN_IN_URL))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
