/*
 * Starts the launcher under Mono with a fake browser script and checks, from the arguments that
 * script records, which portal URL and profile folder the browser was given. It also checks that
 * the embedded logo resource decodes as an image.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace TelvaVio.Tests
{
    public class LauncherTests
    {
        // Starts the built TelvaVio.exe as a user would, under a fresh XDG_DATA_HOME in which a script
        // at browserPath stands in for the browser and records its arguments; returns that folder.
        private static string RunLauncher(string browserPath, string arguments)
        {
            // A new GUID-named folder per run keeps one test's recorded arguments from being read
            // by another.
            string dataHome = Path.Combine(Path.GetTempPath(), "TelvaVio.Tests." + Guid.NewGuid().ToString("N"));
            string recorder = Path.Combine(dataHome, browserPath);
            Directory.CreateDirectory(Path.GetDirectoryName(recorder));
            // The script writes each argument on its own line to a temporary file, then renames it
            // to args, so a reader never sees a half-written file.
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$XDG_DATA_HOME/args.tmp\"\nmv \"$XDG_DATA_HOME/args.tmp\" \"$XDG_DATA_HOME/args\"\n");
            // The script must be executable before the launcher starts, so this waits for chmod to
            // finish.
            Process.Start("chmod", "+x \"" + recorder + "\"").WaitForExit();

            // Arguments are appended unescaped, so any quoting inside them is parsed by Mono's
            // command line.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(SplashScreenForm).Assembly.Location + "\" " + arguments);
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            using (Process launcher = Process.Start(psi))
            {
                // Fails after 30 seconds if the launcher hangs instead of exiting on its own.
                Assert.True(launcher.WaitForExit(30000), "the launcher did not exit by itself");
            }
            return dataHome;
        }

        private static string[] RecordedArguments(string dataHome)
        {
            string args = Path.Combine(dataHome, "args");
            // Polls up to 50 times at 100 ms, about 5 seconds, since the browser script may finish
            // after the launcher exits.
            for (int i = 0; i < 50 && !File.Exists(args); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(args), "no browser was started");
            return File.ReadAllLines(args);
        }

        [Fact]
        public void SplashThenPortalOpensInEdgeWithOwnProfile()
        {
            // The URL argument carries quotes and a trailing backslash; the test expects the
            // double quote as %22 and neither the single quotes nor the backslash.
            string dataHome = RunLauncher("Microsoft/Edge/Application/msedge.exe", "'file:///portal/a\"b\\'");

            string[] args = RecordedArguments(dataHome);
            string profileDir = Path.Combine(dataHome, "TelvaVio", "Profile");
            Assert.Contains("--app=file:///portal/a%22b", args);
            Assert.Contains("--user-data-dir=" + profileDir, args);
            Assert.True(Directory.Exists(profileDir));
        }

        [Fact]
        public void DefaultPortalOpensInChromeWhenEdgeIsMissing()
        {
            // Only a Chrome script exists, and an empty URL argument is expected to fall back to
            // the default portal.
            string dataHome = RunLauncher("Google/Chrome/Application/chrome.exe", "''");

            Assert.Contains("--app=https://retail-portal.example/home", RecordedArguments(dataHome));
        }

        [Fact]
        public void LogoResourceLoadsAsImage()
        {
            using (Stream stream = typeof(SplashScreenForm).Assembly.GetManifestResourceStream("TelvaVio.logo.png"))
            {
                Assert.NotNull(stream);
                using (Image logo = Image.FromStream(stream))
                {
                    Assert.True(logo.Width > 0 && logo.Height > 0);
                }
            }
        }
    }
}
