/*
 * Runs a ClickOnce update in two asynchronous stages. UpdateApplication starts an update check,
 * and the check's completion handler starts the download and install when an update exists. The
 * install's completion hands control to OnComplete or, if none is set, exits the application. Both
 * stages report progress text through the optional SetProgress callback, so callers assign
 * SetProgress and OnComplete before calling UpdateApplication.
 */
using System.Deployment.Application;
using System.Windows.Forms;

namespace TELBELIA
{
    public class AppUpdate
    {
        /// <summary>
        /// Callers assign these callbacks; both are null-checked before use, so either may be left
        /// unset.
        /// </summary>
        public delegate void SetProgressDelegate(string text);
        public delegate void OnCompleteDelegate();
        public SetProgressDelegate SetProgress { get; set; }
        public OnCompleteDelegate OnComplete { get; set; }

        long sizeOfUpdate = 0;

        public void UpdateApplication()
        {
            // Outside a ClickOnce install nothing happens, and neither callback is invoked.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
                ad.CheckForUpdateCompleted += new CheckForUpdateCompletedEventHandler(ad_CheckForUpdateCompleted);
                ad.CheckForUpdateProgressChanged += new DeploymentProgressChangedEventHandler(ad_CheckForUpdateProgressChanged);
                ad.CheckForUpdateAsync();
            }
        }

        void ad_CheckForUpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            // Byte counts are integer-divided by 1024, so 1,536,000 bytes shows as 1500K and
            // anything under 1024 bytes shows as 0K.
            if (SetProgress != null)
                SetProgress(string.Format("Downloading: {0}. {1:D}K of {2:D}K downloaded.", GetProgressString(e.State), e.BytesCompleted / 1024, e.BytesTotal / 1024));
        }

        string GetProgressString(DeploymentProgressState state)
        {
            if (state == DeploymentProgressState.DownloadingApplicationFiles)
            {
                return "application files";
            }
            else if (state == DeploymentProgressState.DownloadingApplicationInformation)
            {
                return "application manifest";
            }
            else
            {
                // The remaining state, DownloadingDeploymentInformation, and any other value land
                // here.
                return "deployment manifest";
            }
        }

        void ad_CheckForUpdateCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            // An error stops the sequence before UpdateAvailable is read; the message box is the
            // only report, and OnComplete is not called.
            if (e.Error != null)
            {
                MessageBox.Show("ERROR: Could not retrieve new version of the application. Reason: \n" + e.Error.Message + "\nPlease report this error to the system administrator.");
                return;
            }
            else if (e.Cancelled == true)
            {
                MessageBox.Show("The update was cancelled.");
            }

            if (e.UpdateAvailable)
            {
                sizeOfUpdate = e.UpdateSizeBytes;
                // The install stage starts only from this handler, after the check reports an
                // available update.
                BeginUpdate();
            }
        }

        void BeginUpdate()
        {
            ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
            ad.UpdateCompleted += new System.ComponentModel.AsyncCompletedEventHandler(ad_UpdateCompleted);
            ad.UpdateProgressChanged += new DeploymentProgressChangedEventHandler(ad_UpdateProgressChanged);
            ad.UpdateAsync();
        }

        void ad_UpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            // For example, 512000 of 1024000 bytes gives "500K out of 1000K downloaded - 50%
            // complete".
            string downloadmessage = string.Format("{0:D}K out of {1:D}K downloaded - {2:D}% complete", e.BytesCompleted / 1024, e.BytesTotal / 1024, e.ProgressPercentage);
            if (SetProgress != null)
                SetProgress(downloadmessage);
        }

        void ad_UpdateCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                MessageBox.Show("The update of the application's latest version was cancelled.");
                return;
            }
            else if (e.Error != null)
            {
                MessageBox.Show("ERROR: Could not install the latest version of the application. Reason: \n" + e.Error.Message + "\nPlease report this error to the system administrator.");
                return;
            }

            // A caller-supplied OnComplete replaces the default exit entirely; App uses it to
            // close the progress form and restart.
            if (OnComplete != null)
            {
                OnComplete();
                return;
            }

            MessageBox.Show("The application has been updated. Start it again");
            // Without a callback the app exits instead of restarting, leaving the user to start it
            // again.
            System.Windows.Forms.Application.Exit();
        }
    }
}
