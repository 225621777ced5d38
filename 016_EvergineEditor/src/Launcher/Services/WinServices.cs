/*
 * Static Windows helpers built on user32 and shell32 P/Invoke and on WMI, with no shared state
 * beyond a constant. One helper brings a process's main window to the foreground and restores it
 * first if it is minimized. Another reads a process's full command line through a WMI query on its
 * id. GetModelAppId chooses the taskbar grouping identifier in a fixed order. It uses an
 * AppUserModelID from an ini file beside the entry assembly if there is one, then the identifier
 * the process already has, and otherwise a SHA-256 hex hash of the entry assembly's folder. The
 * ini value and the hash are set on the process before they are returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Evergine.Editor.Launcher.Services
{
    public static class WinServices
    {
        /// <summary>
        /// ShowWindow command value that restores a minimized window to its previous size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("shell32.dll", SetLastError = true)]
        private static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string appID);

        [DllImport("shell32.dll")]
        private static extern void GetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] out string appID);

        public static void BringProcessToFront(Process process)
        {
            IntPtr handle = process.MainWindowHandle;

            // IsIconic reports whether the window is minimized; such a window is restored before
            // it is brought to the foreground.
            if (IsIconic(handle))
            {
                ShowWindow(handle, SW_RESTORE);
            }

            SetForegroundWindow(handle);
        }

        public static string GetCommandLine(Process process)
        {
            string commandLine = null;

            // Only the first matching WMI object is read; if nothing matches or its CommandLine is
            // null, the method returns null.
            using (ManagementObjectSearcher commandLineSearcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}"))
            {
                foreach (ManagementObject commandLineObject in commandLineSearcher.Get())
                {
                    commandLine = commandLineObject["CommandLine"]?.ToString();
                    break;
                }
            }

            return commandLine;
        }

        /// <summary>
        /// Gets the model AppId.
        /// </summary>
        public static string GetModelAppId()
        {
            // An identifier from the ini file takes priority over any identifier the process
            // already has.
            if (TryReadModelAppIdFromIni(out string modelAppId))
            {
                SetCurrentProcessExplicitAppUserModelID(modelAppId);
                return modelAppId;
            }

            // If we don't have a model AppId, let's create a hash using the executable's path.
            // This identifier is used to group the taskbar icon with the started application.
            if (!TryGetCurrentProcessExplicitAppUserModelID(out string appId))
            {
                // The same install folder always hashes to the same 64-character identifier, so
                // taskbar grouping stays stable across runs.
                appId = GetHashString(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
                SetCurrentProcessExplicitAppUserModelID(appId);
            }

            return appId;
        }

        private static bool TryReadModelAppIdFromIni(out string appModelId)
        {
            try
            {
                // For an entry assembly D\App.dll, this looks for D\App.ini.
                var executablePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".ini");
                if (File.Exists(executablePath))
                {
                    using (var contentReader = new StreamReader(executablePath))
                    {
                        var contentString = contentReader.ReadToEnd();
                        var file = SharpINI.INIReader.ReadINI(contentString);
                        appModelId = file["Identifiers"]["AppUserModelID"];

                        // An empty value reports false but leaves the out value empty rather than
                        // null.
                        return !string.IsNullOrEmpty(appModelId);
                    }
                }
            }
            catch
            {
            }

            // Reached when the file is absent or when an exception during reading or parsing was
            // swallowed.
            appModelId = null;
            return false;
        }

        private static bool TryGetCurrentProcessExplicitAppUserModelID(out string appId)
        {
            try
            {
                // Any exception from the native call is treated as the process having no explicit
                // identifier.
                GetCurrentProcessExplicitAppUserModelID(out appId);
                return !string.IsNullOrEmpty(appId);
            }
            catch
            {
                appId = null;
                return false;
            }
        }

        private static string GetHashString(string inputString)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                StringBuilder builder = new StringBuilder();
                // Each of the 32 hash bytes becomes two uppercase hex digits.
                foreach (byte b in sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(inputString)))
                {
                    builder.Append(b.ToString("X2"));
                }

                return builder.ToString();
            }
        }
    }
}
