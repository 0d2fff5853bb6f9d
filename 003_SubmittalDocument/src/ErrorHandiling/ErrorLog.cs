using System;
using System.IO;

namespace ErrorHandiling
{
    public static class ErrorLog
    {
        /// <summary>
        /// Appends one run's entry to SubmittalDocLog.txt in logPath: the time, success or failure,
        /// the exception's message and stack when there is one, the message when not empty, and
        /// the window's text.
        /// </summary>
        public static void LogFileWrite(Exception ex, string logPath, string message, bool success, string windowText)
        {
            using (StreamWriter writer = new StreamWriter(Path.Combine(logPath, "SubmittalDocLog.txt"), true))
            {
                writer.WriteLine("-------------------" + DateTime.Now + "-------------------");
                writer.WriteLine(success ? "Success" : "Failure");
                if (ex != null)
                {
                    writer.WriteLine("Error Message : " + ex.Message);
                    writer.WriteLine("Stack Trace : " + ex.StackTrace);
                }
                if (message != "")
                    writer.WriteLine(message);
                writer.WriteLine(windowText);
            }
        }
    }
}
