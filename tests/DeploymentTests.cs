using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TELBELIA;
using Xunit;

namespace Tests
{
    public class DeploymentTests : IDisposable
    {
        // The ClickOnce stand-in takes the application as deployed from the manifest in its base folder.
        readonly string localManifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tests.application");
        readonly string updateManifest = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".application");

        public DeploymentTests()
        {
            // Production settings keep App.VersionTitle free of the "TESTING SERVER - " prefix
            // that the test settings add, which the title assertions below depend on.
            TELBELIA.Environment.Current = TELBELIA.Environment.ProductionSettings;
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so this works for tests that never
            // deploy or that deploy without an update manifest.
            TELBELIA.Environment.Current = null;
            File.Delete(localManifest);
            File.Delete(updateManifest);
        }

        static string Manifest(string version, string updateLocation)
        {
            return "<assembly><assemblyIdentity name=\"tests.application\" version=\"" + version + "\"/>"
                + "<deployment><deploymentProvider codebase=\"" + updateLocation + "\"/></deployment></assembly>";
        }

        void Deploy(string version, string availableVersion)
        {
            File.WriteAllText(localManifest, Manifest(version, updateManifest));
            // A null availableVersion leaves no update manifest, so the download fails; the update
            // manifest points at itself, so installing it keeps the same codebase.
            if (availableVersion != null) File.WriteAllText(updateManifest, Manifest(availableVersion, updateManifest));
        }

        [Fact]
        public void VersionTitleShowsTheDeployment()
        {
            // No local manifest exists yet, so nothing counts as published; this relies on Dispose
            // deleting the manifest and on tests not running in parallel.
            Assert.False(App.IsPublished);
            Assert.Equal("Not Published", App.VersionTitle);

            Deploy("1.2.3.4", "1.2.4.0");
            Assert.True(App.IsPublished);
            Assert.Equal(new Version(1, 2, 3, 4), App.CurrentVersion);
            Assert.Equal(new Version(1, 2, 4, 0), App.AvailableVersion);
            // The expected title is the current version, a comma, and the update manifest's last
            // write time formatted as MM/dd/yyyy hh:mm tt.
            Assert.Equal("1.2.3.4," + File.GetLastWriteTime(updateManifest).ToString("MM/dd/yyyy hh:mm tt"), App.VersionTitle);
        }

        // Runs AppUpdate as App.CheckForUpdate does, on a Windows Forms thread, until it hands on or shows a message.
        List<string> Update(Dialogs dialogs, out bool completed)
        {
            List<string> progress = new List<string>();
            bool done = false;
            // WebClient raises its completion events through the current synchronization context,
            // so the DoEvents loop below is what delivers them, along with the Dialogs timer
            // ticks.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            new AppUpdate() { SetProgress = progress.Add, OnComplete = () => done = true }.UpdateApplication();
            Stopwatch watch = Stopwatch.StartNew();
            while (!done && dialogs.Texts.Count == 0 && watch.Elapsed.TotalSeconds < 20)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // False means the loop stopped on a message box or on the 20 second limit, not on
            // OnComplete.
            completed = done;
            return progress;
        }

        [Fact]
        public void NewerVersionIsInstalled()
        {
            Deploy("1.0.0.0", "1.0.1.0");
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                List<string> progress = Update(dialogs, out bool completed);
                Assert.True(completed);
                Assert.Empty(dialogs.Texts);
                Assert.Contains(progress, text => text.StartsWith("Downloading: deployment manifest."));
                Assert.Contains(progress, text => text.EndsWith("downloaded - 100% complete"));
            }
            Assert.Equal(File.ReadAllText(updateManifest), File.ReadAllText(localManifest));
        }

        [Fact]
        public void UnreadableUpdateLocationGivesTheErrorMessage()
        {
            Deploy("1.0.0.0", null);
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                Update(dialogs, out bool completed);
                // On a failed download AppUpdate shows one error message and never calls
                // OnComplete.
                Assert.False(completed);
                Assert.StartsWith("ERROR: Could not retrieve new version", Assert.Single(dialogs.Texts));
            }
        }

        [Fact]
        public void SameVersionShowsNothing()
        {
            Deploy("1.0.0.0", "1.0.0.0");
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                // Equal versions must produce no message box and leave no form open.
                App.CheckForUpdate();
                Assert.Empty(dialogs.Texts);
            }
            Assert.Empty(Application.OpenForms);
        }
    }
}
