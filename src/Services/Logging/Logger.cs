/*
 * Writes timestamped debug lines to a per-session log file, controlled by appSettings. DebugLog
 * turns logging on, DebugIncludeThreads adds thread details to each line, LogEmailBodies is
 * exposed as a flag, and LogPath overrides the folder. When logging is off, or the folder cannot
 * be created, no file is opened and WriteDebug returns at once. Writes are locked, so several
 * threads can share one instance.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Act.Outlook.API.Services.Logging
{
    public class Logger
    {
        private readonly StreamWriter logStream;
        private readonly bool _logging;
        private readonly bool _includeThreadDetails;

        /// <summary>
        /// Calls the native Win32 function for the OS thread ID, which is logged next to the
        /// managed thread ID.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        public static extern int GetCurrentWin32ThreadId();

        public bool LogEmailBodies { get; private set; }

        public Logger()
        {
            // When DebugLog is off, the constructor stops here, so the other flags stay false and
            // logStream stays null.
            _logging = GetBoolSetting("DebugLog");
            if (!_logging)
            {
                return;
            }

            _includeThreadDetails = GetBoolSetting("DebugIncludeThreads");
            LogEmailBodies = GetBoolSetting("LogEmailBodies");

            string logFolder;
            if (HasSetting("LogPath"))
            {
                // LogPath is used as given; without it, the folder is the ActOutlookAddIn folder
                // under local application data.
                logFolder = ConfigurationManager.AppSettings["LogPath"];
            }
            else
            {
                logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ActOutlookAddIn");
            }

            if (!Directory.Exists(logFolder))
            {
                try
                {
                    Directory.CreateDirectory(logFolder);
                }
                catch (Exception)
                {
                    // If the folder cannot be created, logging is switched off instead of failing
                    // the constructor.
                    _logging = false;
                    return;
                }
            }

            // Each Logger instance starts its own file, named from the local time to the second,
            // and appends to it if the name already exists.
            var logfile = Path.Combine(logFolder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
            logStream = File.AppendText(logfile);
        }

        private bool HasSetting(string settingKey)
        {
            return ConfigurationManager.AppSettings.AllKeys.Contains(settingKey);
        }

        private bool GetBoolSetting(string settingKey, bool defaultValue = false)
        {
            if (!HasSetting(settingKey))
            {
                return defaultValue;
            }

            var logSetting = ConfigurationManager.AppSettings[settingKey];
            // Only the first letter matters, ignoring case: "Yes", "true" and "T" enable the
            // setting, while "1", "on" and "no" do not.
            return logSetting.StartsWith("Y", StringComparison.OrdinalIgnoreCase) ||
                   logSetting.StartsWith("T", StringComparison.OrdinalIgnoreCase);
        }

        public void WriteDebug(string source, string text)
        {
            if (!_logging)
            {
                return;
            }

            string formattedText;

            if (!_includeThreadDetails)
            {
                // Timestamps use the round-trip "O" format, which includes fractional seconds and
                // the time-zone offset.
                formattedText = $"{DateTime.Now:O}, {source} * {text}";
            }
            else
            {
                var currThread = Thread.CurrentThread;
                // The Win32 thread ID is written in hex padded to at least four digits, next to
                // the pool, background and apartment flags of the managed thread.
                formattedText =
                    $"{DateTime.Now:O}, {source} * {text}, ManagedThreadId: {currThread.ManagedThreadId} [0x{GetCurrentWin32ThreadId():x4}], " +
                    $"IsThreadPoolThread: {currThread.IsThreadPoolThread}, IsBackground: {currThread.IsBackground}, ApartmentState: {currThread.GetApartmentState()}";
            }

            // The lock keeps lines written from several threads whole.
            lock (logStream)
            {
                logStream.WriteLine(formattedText);
                // Flushing after each line keeps the file current even if the process ends without
                // closing the stream.
                logStream.Flush();
            }
        }
    }
}
