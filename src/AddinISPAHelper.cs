/*
 * Finds an external sync program through install paths read from the registry and asks it to run
 * an Outlook or Google sync by posting a window message to its dialog window. The constructor
 * resolves the executable path once and records whether the file exists. StartSync looks for the
 * window by class name, launches the executable if no window is found, and posts the command once
 * a handle exists. StartSync and LaunchSync share _windowHandle, so a handle found after a launch
 * is the one StartSync posts to. Failures are logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Act.WebAPI;

namespace Act.Outlook.API {
    public class AddinISPAHelper {
        #region Helper types...
        public enum ServiceProviderType {
            Windows,
            Web
        }
        public enum SyncRequestType {
            Outlook,
            Google
        }
        #endregion

        private const string LOG_SOURCE = "AddinISPAHelper";

        //private members...
        private ILogSupport _log;

        //win32 api calls...
        [DllImport("user32.dll", EntryPoint = "FindWindowA", SetLastError = true)]
        private static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll", SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam,
            uint fuFlags, uint timeout, IntPtr lpdwResult);

        //ISPA constants...
        private const string SYNC_PROCESS_PATH = @"Integration Services Patch for Act!\ISPA.EXE";
        /// <summary>
        /// Timeout in milliseconds, passed to WaitForInputIdle in LaunchSync.
        /// </summary>
        private const int WAIT_FOR_SYNC_PROCESS_IDLE = 5000; //5 seconds
        private const int WM_USER = 0x0400;
        /// <summary>
        /// Message number posted to the sync window. wParam carries one of the command constants
        /// below and lParam carries ACT_VERSION.
        /// </summary>
        private const int WM_ISPA_MSG = 2618;
        private const uint ACT_VERSION = 0xA20; //2592

        //ISPA message wParams...
        public const uint RELOAD_SETTINGS = 0;
        public const uint OUTLOOK_SYNC = 1;
        public const uint GOOGLE_SYNC = 2;
        public const uint HALT_SYNC = 3;
        public const uint VERIFY_URL = 4;

        //determined in constructor...
        private readonly bool _syncIsAvailable;
        /// <summary>
        /// Stays empty unless SyncIsAvailable found the executable at one of its two candidate
        /// paths.
        /// </summary>
        private readonly string _syncProcessFullPath;
        /// <summary>
        /// Holds 0 when FindWindow finds no window. StartSync refreshes it, and LaunchSync
        /// refreshes it again after a launch.
        /// </summary>
        private int _windowHandle;

        /// <summary>
        /// Availability is fixed here, so a sync program installed later is not noticed by this
        /// instance.
        /// </summary>
        public AddinISPAHelper(ServiceProviderType serviceProviderType) {
            _log = ServiceContainer.Current.Get<ILogSupport>();
            _syncIsAvailable = SyncIsAvailable(serviceProviderType, out _syncProcessFullPath);
            _log.LogDebug(_syncIsAvailable ? $"{LOG_SOURCE} * SyncIsAvailable[{_syncProcessFullPath}]" : $"!!! {LOG_SOURCE} * Sync NOT FOUND (not installed?)");
        }

        public void StartSync(SyncRequestType syncRequestType) {
            try {
                _log.LogDebug($">>{nameof(StartSync)}");
                var syncType = "Unknown";
                // These defaults survive only for an enum value outside the two cases; Outlook and
                // Google both overwrite them.
                uint command = 0;
                var cmdStr = "RELOAD_SETTINGS";
                var result = string.Empty;
                //build icon msg...
                switch (syncRequestType) {
                    case SyncRequestType.Outlook:
                        syncType = "Outlook";
                        command = OUTLOOK_SYNC;
                        cmdStr = "OUTLOOK_SYNC";
                        break;
                    case SyncRequestType.Google:
                        syncType = "Google";
                        command = GOOGLE_SYNC;
                        cmdStr = "GOOGLE_SYNC";
                        break;
                }
                _log.LogDebug($"{nameof(StartSync)} * syncTarget {syncType} command {cmdStr} ({command})");
                //look for ISPA's ghost window...
                _windowHandle = FindWindow("ActISPADlg", null);
                _log.LogDebug($"{nameof(StartSync)} * windowHandle={_windowHandle}");
                // When the executable was not found, nothing is launched or posted, even if the
                // window exists.
                if (_syncIsAvailable) {
                    //if not running start via process...
                    if (_windowHandle == 0) {
                        // On success LaunchSync updates _windowHandle, which the next check reads.
                        // A launch that succeeds but whose window is not found yet leaves the
                        // handle at 0, so nothing is posted.
                        if (!LaunchSync(syncRequestType)) {
                            _log.LogDebug($"{nameof(StartSync)} * tried to launch sync");
                            result = $"Failed launching external contacts/calendar sync ({syncType})";
                        }
                    }
                    //send msg to ISPA...
                    if (_windowHandle != 0) {
                        _log.LogDebug($"{nameof(StartSync)} * sending command {cmdStr}");
                        // PostMessage queues the message and returns without waiting for the sync
                        // program to handle it, so its return value is only logged.
                        var r = PostMessage(new IntPtr(_windowHandle), WM_ISPA_MSG, new IntPtr(command), new IntPtr(ACT_VERSION));
                        _log.LogDebug($"{nameof(StartSync)} * command result {r}");
                        result = $"Sent sync command {cmdStr} to {syncType}";
                    }
                }
                else 
                    result = "Sync application not found";
                _log.LogDebug($"{nameof(StartSync)} * {result}");
                _log.LogDebug($"<<{nameof(StartSync)}");
            }
            catch (Exception ex) {
                _log.LogDebug($"!!! {nameof(StartSync)} * failed: {ex.Message}");
            }

        }

        /// <summary>
        /// Starts the executable with -icon plus a user flag for the target, for example Google
        /// gives "-icon -user=g". It then waits for the process to become idle and looks up its
        /// window. Returns true when the process became idle, whether or not the window was then
        /// found.
        /// </summary>
        private bool LaunchSync(SyncRequestType syncRequestType) {
            var result = false;
            try {
                _log.LogDebug($">>{nameof(LaunchSync)}");
                var arguments = "-icon";
                //build icon msg...
                switch (syncRequestType) {
                    case SyncRequestType.Outlook:
                        arguments = string.Join(" ", arguments, "-user=o");
                        break;
                    case SyncRequestType.Google:
                        arguments = string.Join(" ", arguments, "-user=g");
                        break;
                }

                var idle = false;
                _log.LogDebug($"{nameof(LaunchSync)} * starting process {_syncProcessFullPath} {arguments}");
                using (var myProcess = new Process()) {
                    myProcess.StartInfo.FileName = _syncProcessFullPath;
                    myProcess.StartInfo.Arguments = arguments;
                    myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(_syncProcessFullPath);
                    myProcess.StartInfo.CreateNoWindow = false;
                    myProcess.Start();
                    _log.LogDebug($"{nameof(LaunchSync)} * waiting for process idle");
                    // This returns false if the process is not idle within the timeout. Disposing
                    // the Process object afterwards does not stop the program.
                    idle = myProcess.WaitForInputIdle(WAIT_FOR_SYNC_PROCESS_IDLE);
                }
                //look for ISPA's ghost window...
                if (idle) {
                    _log.LogDebug($"{nameof(LaunchSync)} * got idle, finding window");
                    _windowHandle = FindWindow("ActISPADlg", null);
                    result = true;
                    _log.LogDebug($"{nameof(LaunchSync)} * windowHandle={_windowHandle}, launched={result}");
                }
                else
                   _log.LogDebug($"{nameof(LaunchSync)} * not idle by {WAIT_FOR_SYNC_PROCESS_IDLE} seconds");
                _log.LogDebug($"<<{nameof(LaunchSync)}");
            }
            catch (Exception ex) {
                _log.LogDebug($"!!! {nameof(LaunchSync)} * failed: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// First tries the install path from the default registry lookup. It then tries the 64-bit
        /// lookup with "Program Files" replaced by "Program Files (x86)". A missing registry value
        /// becomes an empty string, which leaves SYNC_PROCESS_PATH as a path relative to the
        /// current directory.
        /// </summary>
        private bool SyncIsAvailable(ServiceProviderType serviceProviderType, out string syncProcessFullPath) {
            var result = false;
            syncProcessFullPath = string.Empty;
            try {
                _log.LogDebug($">>{nameof(SyncIsAvailable)}");
                var syncProcessFullPathTemp =
                    Path.Combine(
                        GetActInstallPath(serviceProviderType) ?? string.Empty,
                        SYNC_PROCESS_PATH);
                // The assignment inside the condition sets the return value as well as choosing
                // the branch.
                if (result = File.Exists(syncProcessFullPathTemp))
                    syncProcessFullPath = syncProcessFullPathTemp;
                else {
                    syncProcessFullPathTemp =
                        Path.Combine(
                            GetActInstallPath(serviceProviderType, true) ?? string.Empty,
                            SYNC_PROCESS_PATH);
                    // Example: an InstallPath of C:\Program Files\Act becomes C:\Program Files
                    // (x86)\Act, followed by SYNC_PROCESS_PATH.
                    syncProcessFullPathTemp = syncProcessFullPathTemp.Replace("Program Files",
                        "Program Files (x86)");
                    _log.LogDebug("SyncIsAvailable 64bit path:" + syncProcessFullPathTemp);
                    if (result = File.Exists(syncProcessFullPathTemp))
                        syncProcessFullPath = syncProcessFullPathTemp;
                }
                _log.LogDebug($"<<{nameof(SyncIsAvailable)} * found? {result}");
            }
            catch(Exception ex) {
                _log.LogDebug($"{nameof(SyncIsAvailable)} * {ex.Message}");
            }
            return result;
        }

        public static string GetActInstallPath(ServiceProviderType serviceProviderType) {
            return GetActInstallPath(serviceProviderType, false);
        }

        /// <summary>
        /// Windows and Web providers read InstallPath from different subkeys; is64bit chooses which
        /// Utilities helper reads it.
        /// </summary>
        public static string GetActInstallPath(ServiceProviderType serviceProviderType, bool is64bit) {
            var subKey = serviceProviderType == ServiceProviderType.Windows ? @"Act\Install": @"ACT Premium for Web Outlook Integration";
            if(!is64bit)
                return Utilities.HKLMSOFTWARE_KeyValue(subKey, "InstallPath");

            return Utilities.HKLMSOFTWARE_KeyValue64(subKey, "InstallPath");
        }
    }
}
