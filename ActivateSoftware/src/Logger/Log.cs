/*
 * Writes each log message to two places: a dated text file beside the running assembly, and the
 * Windows event log. GetFilePath builds the path from a template, EnsureFile makes sure its folder
 * exists and opens the file for appending, and Write formats the line and sends it to both
 * targets. Each target sits in its own try block whose errors are swallowed, so logging never
 * throws to the caller and a failed file write does not stop the event log entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ActivateSoftware.Logger
{
    public static class Log
    {

        private static string GetFilePath()
        {
            var now = DateTime.Now;
            var tplString = "{basedir}/logs/{shortdate}.log";

            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The shortdate token is replaced, then the template is split on "/" so Path.Combine
            // rejoins the pieces with the platform separator, giving basedir, logs and the dated
            // .log name; the longdate replacement has no effect because this template lacks that
            // token.
            var parts = tplString.Replace("{shortdate}", now.ToString("yyyy-MM-dd")).Replace("{longdate}", now.ToString("yyyy-MM-dd hh:mm:ss")).Split("/");
            // basedir is replaced only after combining, so the assembly folder ends up as the
            // first part of the path, and each calendar day gets its own file.
            return Path.Combine(parts).Replace("{basedir}", baseDir);
        }

        private static StreamWriter EnsureFile()
        {
            var filePath = GetFilePath();
            var subDir = Path.GetDirectoryName(filePath);
            // File.AppendText creates a missing file but not a missing folder, so the logs folder
            // is created here first; the caller must dispose the returned writer.
            if (!Directory.Exists(subDir)) Directory.CreateDirectory(subDir);
            return File.AppendText(filePath);
        }

        public static void Write(string logMessage, LogLevel level = LogLevel.Information)
        {
            // File
            try
            {
                string converted = $"{DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss")} ({level}): {logMessage}\n";
                using (StreamWriter writer = EnsureFile())
                {
                    writer.Write(converted);
                    writer.Flush();
                }
            }
            catch (Exception)
            {

            }
            // Event Log
            try
            {
                // Trace is logged as Information, while Debug and None match no case and reach
                // only the file.
                switch (level)
                {
                    case LogLevel.Trace:
                    case LogLevel.Information:
                        EventLog.WriteEntry("CALLANIXActivation", logMessage, EventLogEntryType.Information); break;
                    case LogLevel.Warning:
                        EventLog.WriteEntry("CALLANIXActivation", logMessage, EventLogEntryType.Warning); break;
                    case LogLevel.Error:
                    case LogLevel.Critical:
                        EventLog.WriteEntry("CALLANIXActivation", logMessage, EventLogEntryType.Error); break;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
