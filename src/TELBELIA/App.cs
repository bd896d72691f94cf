/*
 * Static helpers for a ClickOnce-deployed Windows Forms client that find the executable's folder,
 * report the deployed version and check for updates. CheckForUpdate reads the published manifest
 * through AvailableVersion and compares it with the running version. When the published version is
 * newer, it builds a progress form and hands it to AppUpdate, whose callbacks fill the label and
 * then restart the app. VersionTitle combines the test flag from Environment.Current with
 * PublishVersion.
 */
using System;
using System.Deployment.Application;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TELBELIA
{
    public static class App
    {
        public static void SetIcon(string path)
        {
            App.Icon = System.Drawing.Icon.ExtractAssociatedIcon(path);
        }

        public static System.Drawing.Icon Icon { get; set; }
		
		public static string ExecutableDir
		{
			get {
			  // CodeBase is a file URI, and LocalPath turns it into a Windows path; the trailing
			  // backslash lets callers append file names directly.
			  return Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath) + "\\";
			}
		}

		public static bool IsPublished {
			get {
			return ApplicationDeployment.IsNetworkDeployed;
			}
		}
		
		public static string VersionTitle
		{
			get
			{
				// The ?? binds tighter than ?:, so a null Current counts as not test and only the
				// version text is returned.
				return (Environment.Current?.IsTest??false ? "TESTING SERVER - " : "") + PublishVersion;
			}
		}

        /// <summary>
        /// Retrieves the Current Version of the Application
        /// </summary>
        public static Version CurrentVersion
        {
            get
            {
				// CurrentDeployment throws when the app was not installed through ClickOnce, so
				// check IsPublished before reading this.
				return ApplicationDeployment.CurrentDeployment.CurrentVersion;
            }
        }

        /// <summary>
        /// Retrieves the Available Version of the Application
        /// </summary>
		public static Version AvailableVersion
		{
			get
			{
				if (ApplicationDeployment.IsNetworkDeployed)
				{
					// Reads the deployment manifest at the update location and returns the version
					// attribute of the first assemblyIdentity element, because the loop body
					// returns on its first pass. Null comes back when no such element exists or
					// the app is not network deployed.
					using (XmlReader r = XmlReader.Create(ApplicationDeployment.CurrentDeployment.UpdateLocation.AbsoluteUri))
					{
						while (r.ReadToFollowing("assemblyIdentity"))
						{
							string v = r.GetAttribute("version");
							return new Version(v);
						}
					}
				}
				return null;
			}
		}

        public static void CheckForUpdate()
        {
            if (IsPublished)
            {
                Version webVersion = AvailableVersion;
                if (webVersion == null) return;
                if (webVersion > ApplicationDeployment.CurrentDeployment.CurrentVersion)
                {
                    MessageBox.Show(String.Format("Your Current Version is {0}\nAvailable Version is {1}\nApplication will be updated.", ApplicationDeployment.CurrentDeployment.CurrentVersion, webVersion));
                    
                    // The form is shown modeless and UpdateApplication returns at once, so the
                    // label is filled later by the asynchronous progress events through
                    // SetProgress.
                    Form frm = new Form();
                    frm.Width = 600;
                    frm.Height = 200;
                    Label lbl = new Label() { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Font = new System.Drawing.Font("Arial", 12)};
                    frm.Controls.Add(lbl);
                    AppUpdate appUpdate = new AppUpdate()
                    {
                        SetProgress = (txt)=> 
                        {
                            lbl.Text = txt;
                        },
                        OnComplete = () => 
                        {
                            frm.Close();
                            MessageBox.Show("Restart Application");
                            System.Windows.Forms.Application.Restart();
                        }
                    };
                    frm.Show();
                    appUpdate.UpdateApplication();
                }
            }
        }

        static string PublishVersion
        {
            get
            {
                try
                {
                    if (IsPublished)
                    {
                        Version v = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                        string updateLocation = ApplicationDeployment.CurrentDeployment.UpdateLocation.LocalPath;
                        string updateFileDate = updateLocation;
                        // When the update location is not an existing file, the path itself is
                        // shown in place of the manifest's last-write time.
                        if (File.Exists(updateLocation))
                            updateFileDate = new FileInfo(updateLocation).LastWriteTime.ToString("MM/dd/yyyy hh:mm tt");
                        return string.Format("{0}.{1}.{2}.{3},{4}", v.Major, v.Minor, v.Build, v.Revision, updateFileDate);
                    }
                    return "Not Published";
                }
                catch(Exception ex)
                {
                    // Any failure becomes the displayed version text instead of an exception
                    // thrown from the title.
                    return ex.Message;
                }
            }
        }
    }
}
