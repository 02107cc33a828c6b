/*
 * Records the last reported exception, shows it to the user in a message box and can write it to a
 * timestamped debug text file. ExeptionMessage stores the exception in CurrentException, which
 * SaveDebugTxt later reads, so a report can be saved only after an exception has been shown.
 */
using System;
using System.IO;
using System.Reflection;
using LanraVia;


namespace LanmeTra
{
    class HelperExceptions
    {
        /// <summary>
        /// Other classes can only set this; it is read only inside this class.
        /// </summary>
        public static Exception CurrentException { private get; set; }

        public static string SaveDebugTxt()
        {
            if (CurrentException != null)
            {
                string path = Path.Combine(HelperStorage.ROOT,"qvma_debug_" + HelperX.NowToString() + ".txt");
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                using (StreamWriter outputFile = File.CreateText(path))
                {
                    outputFile.WriteLine("LanmeTra assembly version: " + version);
                    outputFile.WriteLine("Crashreport: " + path);
                    outputFile.WriteLine(CurrentException.Message);
                    outputFile.WriteLine(CurrentException.StackTrace);
                    if (CurrentException.InnerException != null)
                    {
                        outputFile.WriteLine(CurrentException.InnerException.Message);
                    }
                }
                return path;
            }
            // An empty string means that no exception has been recorded yet.
            return "";
        }

        public static void ExeptionMessage(Exception ex, bool stacktrace = true)
        {
            CurrentException = ex;
            string message = ex.Message;
            // The stack trace is appended only when requested; the inner exception's message is
            // added in either case.
            if (stacktrace) message += "\n" + ex.StackTrace;

            if (ex.InnerException != null)
            {
                message += "\n" + ex.InnerException.Message;
            }

            System.Diagnostics.Debugger.Log(2, "HelperExceptions.ExeptionMessage", message);
            HelperAndroid.MessageBox(message, "Exception in QVM-A",true);
            
        }

    }
}
