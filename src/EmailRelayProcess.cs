using Microsoft.Win32;
using DalteTec.Configurator.Properties;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DalteTec.Configurator
{
    static class EmailRelayProcess
    {
        // Installation
        private static readonly string sAutoRunRegKey;
        private static readonly string sAutoRunRegValue;
        private static readonly int sKillTimeout;
        private static readonly string sEmailRelayProcessName;
        private static readonly string sEmailRelayExecutable;
        private static readonly string sProcessorExecutable;
        private static readonly string sEmailRelayPath;
        private static readonly string sProcessorPath;

        // Settings
        private static readonly string sAuthFilePath;
        private static readonly string sSpoolPath;

        static EmailRelayProcess()
        {
            sAutoRunRegKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
            sAutoRunRegValue = "DalteTec";
            sKillTimeout = 1000;
            sEmailRelayProcessName = "emailrelay";
            sEmailRelayExecutable = "emailrelay.exe";
            sProcessorExecutable = "processor.exe";

            string installPath = Path.GetDirectoryName(typeof(EmailRelayProcess).Assembly.Location);
            sEmailRelayPath = Path.Combine(installPath, sEmailRelayExecutable);
            sProcessorPath = Path.Combine(installPath, sProcessorExecutable);

            // The auth file and spool folder live beside the per-user local settings file, so each
            // Windows user has their own.
            string settingsPath = Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(
                ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
            sAuthFilePath = Path.Combine(settingsPath, "auth");
            sSpoolPath = Path.Combine(settingsPath, "spool");
        }

        /// <summary>
        /// Gets whether or not Email Relay process is running
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                // The found process is disposed at once; only its existence is reported.
                using (Process ert = GetRunningProcess())
                    return ert != null;
            }
        }

        /// <summary>
        /// Starts Email Relay process
        /// </summary>
        public static void Start()
        {
            // With invalid settings nothing is started and a running relay is left alone.
            if (ValidateSettings())
            {
                // A running relay is stopped first so the new one can take the listen port with
                // the new arguments.
                Stop();

                ProcessStartInfo ertStartup = new ProcessStartInfo(
                    sEmailRelayPath, ConstructArgs(true));
                ertStartup.UseShellExecute = false;
                ertStartup.CreateNoWindow = true;
                Process.Start(ertStartup);
            }
        }

        /// <summary>
        /// Stops Email Relay process
        /// </summary>
        public static void Stop()
        {
            using (Process ert = GetRunningProcess())
                if (ert != null)
                {
                    // A quit message is posted to every window of the relay so it can shut down on
                    // its own; Kill is only the fallback after sKillTimeout milliseconds.
                    foreach (IntPtr wnd in new ProcessWindowsEnumerator(ert.Id).GetProcessWindows())
                        NativeMethods.PostMessage(new HandleRef(null, wnd),
                            WindowMessage.Quit, IntPtr.Zero, IntPtr.Zero);

                    // Wait for successful termination, explicitly kill if needed
                    if (!ert.WaitForExit(sKillTimeout))
                    {
                        Trace.TraceError("Had to kill unresponsive EmailRelay server");
                        ert.Kill();
                        // Kill returns at once; wait until the port is free for the new relay.
                        ert.WaitForExit();
                    }
                }
        }

        /// <summary>
        /// Gets whether or not Email Relay is set to autostart with Windows
        /// </summary>
        public static bool AutoStart
        {
            get
            {
                using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey(
                            sAutoRunRegKey))
                    return (runKey != null) && (runKey.GetValue(sAutoRunRegValue) != null);
            }
            set
            {
                using (RegistryKey runKey = Registry.CurrentUser.CreateSubKey(
                            sAutoRunRegKey))
                    if (value)
                        runKey.SetValue(sAutoRunRegValue, "\"" +
                            typeof(EmailRelayProcess).Assembly.Location + "\" /start");
                    else
                        runKey.DeleteValue(sAutoRunRegValue, false);
            }
        }

        /// <summary>
        /// Gets the current Email Relay process
        /// </summary>
        private static Process GetRunningProcess()
        {
            // Only a process whose executable is the emailrelay.exe beside this assembly counts,
            // so another relay of the same name elsewhere is never stopped. The first match is
            // returned and the ones looked at before it are disposed.
            foreach (Process p in Process.GetProcessesByName(sEmailRelayProcessName))
            {
                try
                {
                    if (string.Equals(p.MainModule.FileName, sEmailRelayPath,
                        StringComparison.InvariantCultureIgnoreCase))
                        return p;
                }
                catch (Exception)
                {
                    // Its module can't be read when it runs under another user or with higher
                    // rights, or has just exited; it is not ours to report, so it is skipped.
                }
                p.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Determines whether the settings make sense
        /// </summary>
        private static bool ValidateSettings()
        {
            if (string.IsNullOrEmpty(Settings.Default.ServerName))
                return false;

            // Both ports must lie in the TCP range 1 to 65535; 0 is rejected.
            if (Settings.Default.ServerPort < 1 || Settings.Default.ServerPort > 65535)
                return false;

            if (Settings.Default.UseAuth)
            {
                // Username and password are only required when login is on.
                if (string.IsNullOrEmpty(Settings.Default.Username))
                    return false;
                if (string.IsNullOrEmpty(Settings.Default.Password))
                    return false;
            }

            if (Settings.Default.ListenPort < 1 || Settings.Default.ListenPort > 65535)
                return false;

            return true;
        }

        /// <summary>
        /// Constructs a command line for Email Relay execution
        /// </summary>
        public static string ConstructArgs(bool updateFilesystem)
        {
            StringBuilder ertArgs = new StringBuilder();
            ertArgs.Append("--as-proxy ");
            ertArgs.Append(Settings.Default.ServerName);
            ertArgs.Append(":");
            ertArgs.Append(Settings.Default.ServerPort);
            ertArgs.Append(" ");
            // The spool folder is made first, as that also makes the folder the auth file goes in.
            if (updateFilesystem)
                Directory.CreateDirectory(sSpoolPath);
            if (Settings.Default.UseAuth)
            {
                // The credentials file is rewritten in full on each start, as one line "LOGIN
                // client user password"; with updateFilesystem false only the command line is
                // built and no files change.
                if (updateFilesystem)
                    using (StreamWriter sw = File.CreateText(sAuthFilePath))
                    {
                        sw.Write("LOGIN client ");
                        sw.Write(Settings.Default.Username);
                        sw.Write(" ");
                        sw.WriteLine(Settings.Default.Password);
                    }

                // TLS is only requested when login is on; with UseAuth off, UseTLS has no effect.
                if (Settings.Default.UseTLS)
                    ertArgs.Append("--client-tls ");

                ertArgs.Append("--client-auth \"");
                ertArgs.Append(sAuthFilePath);
                ertArgs.Append("\" ");
            }
            else if (updateFilesystem)
            {
                // Cleanup
                FileInfo authFile = new FileInfo(sAuthFilePath);
                // Any earlier credentials file is removed when login is off; a failure to delete
                // is only traced, so the relay still starts.
                if (authFile.Exists)
                    try
                    {
                        authFile.Delete();
                    }
                    catch (Exception)
                    {
                        Trace.TraceError("Could not delete file: " + authFile.FullName);
                    }
            }
            ertArgs.Append("--port ");
            ertArgs.Append(Settings.Default.ListenPort);
            ertArgs.Append(" ");
            ertArgs.Append("--spool-dir \"");
            ertArgs.Append(sSpoolPath);
            ertArgs.Append("\" ");
            ertArgs.Append("--filter \"");
            // Spaces in the filter path are escaped with a backslash even inside the quotes; the
            // escaped path, not the quoted one, is what the relay receives as the filter command.
            ertArgs.Append(sProcessorPath.Replace(" ", "\\ "));
            ertArgs.Append("\" ");
            ertArgs.Append("--hidden --no-daemon ");
            // Free-form extra options go last and are not checked or quoted.
            ertArgs.Append(Settings.Default.AdditionalParameters);
            return ertArgs.ToString();
        }
    }
}
