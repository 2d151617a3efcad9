/*
 * Writes installer log lines to the file named by PublicConstants.LogFn, each prefixed with local
 * date, time, level and MsgSource. Log is the core writer; Error logs an exception through it,
 * IncludeLogFile copies another file's text between start and end markers, and Clear trims the
 * file once it grows large. Log, Clear and IncludeLogFile swallow their own failures.
 */
using System;
using System.IO;

namespace SharedSources
{
    public class Logger
    {
        public enum LogMessageLevel
        {
            Info,
            Warning,
            Error
        }

        public enum MessageSource
        {
            Inst,
            Unins
        }

        /// <summary>
        /// Identifies which program wrote a line; it is Inst, the first enum value, until it is
        /// set.
        /// </summary>
        public static MessageSource MsgSource { get; set; }

        public static void Error(Exception e)
        {
            // Only the message text of the exception and of its first inner exception is logged,
            // without stack traces or deeper inner exceptions.
            Log(e.Message, LogMessageLevel.Error);

            if (e.InnerException != null)
            {
                Log("InnerException: " + e.InnerException.Message, LogMessageLevel.Error);
            }
        }

        public static void Clear()
        {
            try
            {
                var fileTerms = File.ReadAllLines(PublicConstants.LogFn);

                if (File.Exists(PublicConstants.LogFn) && fileTerms.Length > 100000)
                {
                    var newContent = new string[90000];
                    Array.Copy(fileTerms, fileTerms.Length - newContent.Length, newContent, 0, newContent.Length);
                    // This adds an extra line break after the last kept line, on top of the one
                    // WriteAllLines writes.
                    newContent[newContent.Length - 1] += "\n";
                    File.WriteAllLines(PublicConstants.LogFn, newContent);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info)
        {
            try
            {
                // A line looks like "[date time] [Warning] [Inst] text" plus a newline, with date
                // and time in the current culture's short formats.
                message = "[" + DateTime.Now.ToShortDateString() + " " +
                   DateTime.Now.ToShortTimeString() + "] [" + messageLevel.ToString() + "] [" + MsgSource.ToString() + "] " + message + Environment.NewLine;

                if (!File.Exists(PublicConstants.LogFn))
                {
                    File.WriteAllText(PublicConstants.LogFn, message);
                }
                else
                {
                    File.AppendAllText(PublicConstants.LogFn, message);
                }
            }
            catch
            {
            }
        }

        public static void IncludeLogFile(string fileName, LogMessageLevel messageLevel = LogMessageLevel.Info)
        {
            try
            {
                string includingContent = "";
                try
                {
                    includingContent = File.ReadAllText(fileName);
                } 
                catch (Exception e)
                {
                    // A read failure is logged in place of the content, so both markers are still
                    // written.
                    includingContent = "FAILED TO READ " + fileName + ": " + e.Message;
                }

                var startMessage = "[" + DateTime.Now.ToShortDateString() + " " +
                   DateTime.Now.ToShortTimeString() + "] [" + messageLevel.ToString() + "] [" + MsgSource.ToString() + "] " + 
                   "Start including " + fileName + Environment.NewLine;

                var endingMessage = "[" + DateTime.Now.ToShortDateString() + " " +
                   DateTime.Now.ToShortTimeString() + "] [" + messageLevel.ToString() + "] [" + MsgSource.ToString() + "] " + 
                   "End including " + fileName + Environment.NewLine;

                if (!File.Exists(PublicConstants.LogFn))
                {
                    File.WriteAllText(PublicConstants.LogFn, startMessage);
                }
                else
                {
                    File.AppendAllText(PublicConstants.LogFn, startMessage);
                }

                if (!File.Exists(PublicConstants.LogFn))
                {
                    File.WriteAllText(PublicConstants.LogFn, includingContent);
                }
                else
                {
                    // The included text is appended raw, without prefixes; if it lacks a trailing
                    // newline, the end marker continues on its last line.
                    File.AppendAllText(PublicConstants.LogFn, includingContent);
                }

                if (!File.Exists(PublicConstants.LogFn))
                {
                    File.WriteAllText(PublicConstants.LogFn, endingMessage);
                }
                else
                {
                    File.AppendAllText(PublicConstants.LogFn, endingMessage);
                }
            }
            catch
            {
            }
        }
    }
}
