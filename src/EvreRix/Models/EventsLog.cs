/*
 * Reports an installation to the server API as one JSON command. MakeInstallEvent checks App's
 * connection and office flags. It then posts the string built by PrepareMessage through a
 * CustomWebClient and logs the server's reply. Any exception is passed to App.ExceptErrorDebug and
 * not rethrown, so a timeout or an HTTP error status never stops the calling code. This includes
 * the WebException that WebClient raises for these.
 */
using System;
using System.Text;

using Newtonsoft.Json.Linq;

using SharedSources;

namespace EvreRix.Models
{
    /// <summary>
    /// Класс отвечающий за логгирование сценариев в БД
    /// </summary>
    public class EventsLog
    {
        //ключ для записи в бд через сервер
        protected static readonly string ADD_EVENT_API_KEY = "YOUR_EVENT_API_KEY";
        
        /// <summary>
        /// Отправка на сервер информации о инсталляции CAM
        /// </summary>
        public static void MakeInstallEvent()
        {
            try
            {
                // The report is sent only with a connection and only when App.InsideDornezoTechOffice
                // is false.
                if (App.HaveInternetConnection && !App.InsideDornezoTechOffice)
                {
                    // The five-second limit covers both the request and the stream reads, because
                    // CustomWebClient applies it to both. UTF-8 keeps the non-ASCII message text
                    // intact in the body.
                    using (var httpWebClient = new CustomWebClient
                    {
                        Timeout = TimeSpan.FromSeconds(5), 
                        Encoding = Encoding.UTF8
                    })
                    {
                        // The header marks the body as JSON. UploadString with only an address and
                        // data sends it as a POST.
                        httpWebClient.Headers.Add("Content-Type", "application/json");

                        var answer = httpWebClient.UploadString(PublicConstants.Dornezo_ServerApi_URL, PrepareMessage());
                        Logger.Log("Add event response: " + answer, Logger.LogMessageLevel.Info);
                    }
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        /// <summary>
        /// Формирование текста сообщения
        /// </summary>
        /// <returns></returns>
        private static string PrepareMessage()
        {
            // This text goes into the "method" key. Its architecture tag comes only from the
            // operating system's bitness.
            string message = "Установка " + PublicConstants.ShortName + " " + Convert.ToString(PublicConstants.Build) + " " + PublicConstants.CamVersion + " " + PublicConstants.Duid + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
            // This text goes into "returnMessage". Unlike the line above, it reports x86 whenever
            // Force32Enabled is set. On a 64-bit OS with Force32Enabled on, "method" ends in x64
            // and "returnMessage" ends in x86.
            string method = "Установлен " + PublicConstants.ShortName + " " + Convert.ToString(PublicConstants.Build) + " " + PublicConstants.CamVersion + " " + PublicConstants.Duid + " " + (PublicConstants.Is64BitOperatingSystem && !PublicConstants.Force32Enabled ? "x64" : "x86");
            // Shape of the request: cmd names the server command, and value carries the author,
            // the two text lines and the API key.
            JObject result = new JObject
            {
                {"cmd", "AddEventLogMessage"},
                {
                    "value", new JObject
                    {
                        {"author", "TelbeRa Installer v" + PublicConstants.InstallerVers},
                        {"method", message},
                        {"returnMessage", method},
                        {"apikey", ADD_EVENT_API_KEY}
                    }
                }
            };
            // JObject.ToString() with no arguments produces indented JSON.
            return result.ToString();
        }
    }
}
