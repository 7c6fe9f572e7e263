/*
 * Tests relay start, stop, command-line building and logon autostart against the shared
 * Settings.Default and real "emailrelay" processes. xUnit builds a new instance for each test, so
 * the constructor restores one known valid set of settings before every test, and Dispose stops
 * any relay the test left running.
 */
using DalteTec.Configurator.Properties;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DalteTec.Configurator.Tests
{
    public class EmailRelayProcessTests : IDisposable
    {
        public EmailRelayProcessTests()
        {
            UseValidSettings();
        }

        /// <summary>
        /// Reset first so values left by an earlier test, such as UseTLS or AdditionalParameters,
        /// return to their defaults; ServerPort keeps its default of 25.
        /// </summary>
        private static void UseValidSettings()
        {
            Settings.Default.Reset();
            Settings.Default.ServerName = "smtp.example.org";
            Settings.Default.UseAuth = true;
            Settings.Default.Username = "user";
            Settings.Default.Password = "secret";
            Settings.Default.ListenPort = 52525;
        }

        public void Dispose()
        {
            EmailRelayProcess.Stop();
        }

        /// <summary>
        /// Sorting the ids lets two snapshots compare equal whatever order the system lists
        /// processes in.
        /// </summary>
        private static int[] RelayIds()
        {
            return Process.GetProcessesByName("emailrelay").Select(p => p.Id).OrderBy(id => id)
                .ToArray();
        }

        [Fact]
        public void StartWritesLoginAndRunsRelayUntilStopped()
        {
            // As for a new user, the settings folder that holds the auth file does not exist yet.
            string authPath = Regex.Match(EmailRelayProcess.ConstructArgs(false),
                "--client-auth \"([^\"]+)\"").Groups[1].Value;
            // Removing the whole folder makes Start create it before it can write the auth file.
            if (Directory.Exists(Path.GetDirectoryName(authPath)))
                Directory.Delete(Path.GetDirectoryName(authPath), true);

            EmailRelayProcess.Start();
            Assert.True(EmailRelayProcess.IsRunning);
            Assert.Equal("LOGIN client user secret", File.ReadAllText(authPath).Trim());

            EmailRelayProcess.Stop();
            Assert.False(EmailRelayProcess.IsRunning);
        }

        [Fact]
        public void InvalidSettingsStartNothingAndLeaveRunningRelayAlone()
        {
            EmailRelayProcess.Start();
            int[] running = RelayIds();
            Assert.NotEmpty(running);

            // Each action spoils one setting; ListenPort 65536 is one past the largest TCP port,
            // 65535. Start must then neither add a relay nor stop the running one, so the sorted
            // ids stay equal.
            foreach (Action spoil in new Action[] {
                () => Settings.Default.ServerName = "",
                () => Settings.Default.ServerPort = 0,
                () => Settings.Default.ListenPort = 65536,
                () => Settings.Default.Password = "" })
            {
                spoil();
                EmailRelayProcess.Start();
                Assert.Equal(running, RelayIds());
                // Restoring valid settings each round means every pass tests exactly one bad
                // value.
                UseValidSettings();
            }
        }

        [Fact]
        public void CommandLineWithoutLoginHasNoTlsOrAuthAndEndsWithExtraParameters()
        {
            Settings.Default.UseAuth = false;
            Settings.Default.UseTLS = true;
            Settings.Default.AdditionalParameters = "--verbose";
            string args = EmailRelayProcess.ConstructArgs(false);
            Assert.DoesNotContain("--client-tls", args);
            Assert.DoesNotContain("--client-auth", args);
            Assert.EndsWith(" --verbose", args);
        }

        [Fact]
        public void AutoStartSetsAndRemovesRunValue()
        {
            EmailRelayProcess.AutoStart = true;
            // The expected value quotes the assembly path, so a path with spaces stays one token,
            // and adds "/start", which Main handles by starting the relay without a window.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(
                "Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Assert.Equal("\"" + typeof(EmailRelayProcess).Assembly.Location + "\" /start",
                    run.GetValue("DalteTec"));
            Assert.True(EmailRelayProcess.AutoStart);

            EmailRelayProcess.AutoStart = false;
            Assert.False(EmailRelayProcess.AutoStart);
        }
    }
}
