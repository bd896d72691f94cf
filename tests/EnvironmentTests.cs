/*
 * Checks how Environment.Initialize picks production or test settings from a test.mode file and
 * how many message boxes it shows while doing so. Each test starts and ends with no settings and
 * no mode file. It also covers PingMachine and App.SetIcon.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TELBELIA;
using Xunit;
using Environment = TELBELIA.Environment;

namespace Tests
{
    public class EnvironmentTests : IDisposable
    {
        // On Linux the path that Environment reads is one file of this literal name in the working folder.
        const string TestModeFile = @"c:\kdcdata\test.mode";

        public EnvironmentTests()
        {
            Environment.Current = null;
            File.Delete(TestModeFile);
        }

        public void Dispose()
        {
            Environment.Current = null;
            File.Delete(TestModeFile);
        }

        /// <summary>
        /// A null mode writes no file. Dialogs answers every message box with the given answer, and
        /// the count of boxes shown is checked before the chosen settings are returned.
        /// </summary>
        EnvironmentSettings InitializeWith(string mode, DialogResult answer, int messages)
        {
            if (mode != null) File.WriteAllText(TestModeFile, mode);
            using (Dialogs dialogs = new Dialogs(answer))
            {
                Environment.Initialize();
                Assert.Equal(messages, dialogs.Texts.Count);
            }
            return Environment.Current;
        }

        [Fact]
        public void TestModeFileChoosesTheSettings()
        {
            Assert.Same(Environment.ProductionSettings, InitializeWith(null, DialogResult.OK, 0));
            // Current must be cleared between calls, because Initialize leaves settings that are
            // already set alone, as the test below shows.
            Environment.Current = null;
            // A leading space, lower case and a trailing newline still select test settings, with
            // one message shown.
            Assert.Same(Environment.TestSettings, InitializeWith(" always\n", DialogResult.OK, 1));
            Assert.StartsWith("TESTING SERVER - ", App.VersionTitle);
            Environment.Current = null;
            Assert.Same(Environment.TestSettings, InitializeWith("PROMPT", DialogResult.OK, 1));
            Environment.Current = null;
            // For PROMPT, OK gives the test settings and Cancel gives production, and both show
            // exactly one message.
            Assert.Same(Environment.ProductionSettings, InitializeWith("PROMPT", DialogResult.Cancel, 1));
        }

        [Fact]
        public void CurrentAlreadySetIsLeftAlone()
        {
            Environment.Current = Environment.LocalhostSettings;
            // Even ALWAYS shows no message and keeps the localhost settings, because Current was
            // set beforehand.
            Assert.Same(Environment.LocalhostSettings, InitializeWith("ALWAYS", DialogResult.OK, 0));
        }

        [Fact]
        public void PingMachine()
        {
            Assert.True(Environment.PingMachine("localhost"));
            // The .invalid name is reserved and never resolves, so the ping must fail.
            Assert.False(Environment.PingMachine("no-such-machine.invalid"));
        }

        [Fact]
        public void SetIconTakesTheFilesIcon()
        {
            App.SetIcon(typeof(App).Assembly.Location);
            // A positive width shows that an icon was actually taken from the assembly file.
            Assert.True(App.Icon.Width > 0);
        }
    }
}
