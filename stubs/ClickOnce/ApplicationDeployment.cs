// Stand-in for ClickOnce (System.Deployment.Application), which Mono does not have: only the members
// that TELBELIA calls. The application counts as deployed when its base folder holds the deployment
// manifest (.application) it was installed from; an update replaces that manifest with the one at
// its deploymentProvider codebase. Events arrive on the caller's thread through WebClient.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace System.Deployment.Application
{
    public enum DeploymentProgressState
    {
        DownloadingDeploymentInformation,
        DownloadingApplicationInformation,
        DownloadingApplicationFiles
    }

    public delegate void DeploymentProgressChangedEventHandler(object sender, DeploymentProgressChangedEventArgs e);
    public delegate void CheckForUpdateCompletedEventHandler(object sender, CheckForUpdateCompletedEventArgs e);

    public class DeploymentProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DeploymentProgressChangedEventArgs(DownloadProgressChangedEventArgs e, DeploymentProgressState state)
            : base(e.ProgressPercentage, null)
        {
            State = state;
            BytesCompleted = e.BytesReceived;
            BytesTotal = e.TotalBytesToReceive;
        }

        public DeploymentProgressState State { get; }
        public long BytesCompleted { get; }
        public long BytesTotal { get; }
    }

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CheckForUpdateCompletedEventArgs(Exception error, bool cancelled, bool updateAvailable, long updateSizeBytes)
            : base(error, cancelled, null)
        {
            UpdateAvailable = updateAvailable;
            UpdateSizeBytes = updateSizeBytes;
        }

        /// <summary>
        /// Unlike ClickOnce, where reading these properties after an error or cancellation throws,
        /// this stub just returns the stored values.
        /// </summary>
        public bool UpdateAvailable { get; }
        public long UpdateSizeBytes { get; }
    }

    public class ApplicationDeployment
    {
        readonly string manifestPath;

        ApplicationDeployment(string manifestPath)
        {
            this.manifestPath = manifestPath;
            XmlDocument manifest = new XmlDocument();
            manifest.Load(manifestPath);
            CurrentVersion = VersionOf(manifest);
            UpdateLocation = new Uri(manifest.GetElementsByTagName("deploymentProvider")[0].Attributes["codebase"].Value);
        }

        static string LocalManifest
        {
            get { return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.application").FirstOrDefault(); }
        }

        public static bool IsNetworkDeployed
        {
            get { return LocalManifest != null; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                string path = LocalManifest;
                // ClickOnce throws InvalidDeploymentException when the application is not network
                // deployed; this stub throws InvalidOperationException instead.
                if (path == null) throw new InvalidOperationException("Application identity is not set.");
                return new ApplicationDeployment(path);
            }
        }

        public Version CurrentVersion { get; }
        public Uri UpdateLocation { get; }

        public event DeploymentProgressChangedEventHandler CheckForUpdateProgressChanged;
        public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;
        public event DeploymentProgressChangedEventHandler UpdateProgressChanged;
        public event AsyncCompletedEventHandler UpdateCompleted;

        static Version VersionOf(XmlDocument manifest)
        {
            return new Version(manifest.GetElementsByTagName("assemblyIdentity")[0].Attributes["version"].Value);
        }

        public void CheckForUpdateAsync()
        {
            Download(DeploymentProgressState.DownloadingDeploymentInformation, CheckForUpdateProgressChanged, (data, error, cancelled) =>
            {
                bool newer = false;
                if (error == null && !cancelled)
                {
                    try
                    {
                        XmlDocument manifest = new XmlDocument();
                        manifest.Load(new MemoryStream(data));
                        newer = VersionOf(manifest) > CurrentVersion;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                // In this stub UpdateSizeBytes is the byte length of the downloaded deployment
                // manifest, or 0 after a failed download, whereas ClickOnce reports the size of
                // the update itself.
                CheckForUpdateCompleted?.Invoke(this, new CheckForUpdateCompletedEventArgs(error, cancelled, newer, data?.Length ?? 0));
            });
        }

        public void UpdateAsync()
        {
            Download(DeploymentProgressState.DownloadingApplicationFiles, UpdateProgressChanged, (data, error, cancelled) =>
            {
                if (error == null && !cancelled)
                {
                    try
                    {
                        File.WriteAllBytes(manifestPath, data);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
                UpdateCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, cancelled, null));
            });
        }

        void Download(DeploymentProgressState state, DeploymentProgressChangedEventHandler progress, Action<byte[], Exception, bool> completed)
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => progress?.Invoke(this, new DeploymentProgressChangedEventArgs(e, state));
            client.DownloadDataCompleted += (sender, e) =>
            {
                client.Dispose();
                completed(e.Error == null && !e.Cancelled ? e.Result : null, e.Error, e.Cancelled);
            };
            client.DownloadDataAsync(UpdateLocation);
        }
    }
}
