// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the Logger.
// Each entry goes to Debug, and to TORREVIA_DATA_DIR/torrevia.log when that variable is set
// (to the console's error stream when it is not). It never throws.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace MobileControls.Common.Utils
{
    public static class Logger
    {
        private static readonly object _lock = new object();

        /// <summary>The site and zone the user is on; added to every later entry.</summary>
        public static string CurrentSelectedSiteId { get; set; }
        public static string CurrentSelectedZoneId { get; set; }

        public static void LogEvent(this string message, string eventName = "", string cPage = "", string extraInfo = "")
        {
            Write("EVENT", message, eventName, cPage, extraInfo, null);
        }

        public static void LogException(this Exception ex, string eventName = "", string cPage = "", string extraInfo = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            string where = string.IsNullOrEmpty(filePath) ? null : $"{filePath}:{lineNumber}";
            Write("EXCEPTION", ex?.Message, eventName, cPage, extraInfo, (where == null ? "" : "at " + where + Environment.NewLine) + ex);
        }

        private static void Write(string kind, string message, string eventName, string cPage, string extraInfo, string detail)
        {
            try
            {
                var line = new StringBuilder();
                line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(kind);
                if (!string.IsNullOrEmpty(cPage)) line.Append(" [").Append(cPage).Append(']');
                if (!string.IsNullOrEmpty(eventName)) line.Append(" (").Append(eventName).Append(')');
                line.Append(' ').Append(message);
                if (!string.IsNullOrEmpty(extraInfo)) line.Append(" | ").Append(extraInfo);
                if (!string.IsNullOrEmpty(CurrentSelectedSiteId)) line.Append(" | site ").Append(CurrentSelectedSiteId);
                if (!string.IsNullOrEmpty(CurrentSelectedZoneId)) line.Append(" | zone ").Append(CurrentSelectedZoneId);
                if (!string.IsNullOrEmpty(detail)) line.Append(Environment.NewLine).Append(detail);
                string text = line.ToString();

                Debug.WriteLine(text);
                lock (_lock)
                {
                    string dir = Environment.GetEnvironmentVariable("TORREVIA_DATA_DIR");
                    if (string.IsNullOrEmpty(dir))
                    {
                        Console.Error.WriteLine(text);
                    }
                    else
                    {
                        Directory.CreateDirectory(dir);
                        File.AppendAllText(Path.Combine(dir, "torrevia.log"), text + Environment.NewLine);
                    }
                }
            }
            catch
            {
                // Logging must never break the caller (it runs in catch blocks and crash handlers).
            }
        }
    }
}
