/*
 * Holds three fixed settings sets and the one selected as Current, which Initialize picks once
 * from a local marker file, plus a ping helper. Inside this namespace the class name hides
 * System.Environment, so Environment.Current in App refers to this class.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TELBELIA
{
    public static  class Environment
    {
        public static EnvironmentSettings TestSettings = new EnvironmentSettings() { IsTest = true, DatabasePort = 3308, MainDomain = "test.portal.example" };
        public static EnvironmentSettings ProductionSettings = new EnvironmentSettings() { IsTest = false, DatabasePort = 3306, MainDomain = "portal.example" };
        public static EnvironmentSettings LocalhostSettings = new EnvironmentSettings() { IsTest = true, DatabasePort = 3306, MainDomain = "localhost/Portal" };

        public static EnvironmentSettings Current { get; set; }

		public static bool PingMachine(string machine, int attempts = 1, int delay = 300) {
			try {
				System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping();
				for (int i = 0; i < attempts; i++) {
					// Each attempt waits up to delay ms for a reply and sleeps delay ms after a
					// failure. With 3 attempts and 300 ms that is at most about 1.8 s, and 0
					// attempts returns false without sending anything.
					System.Net.NetworkInformation.PingReply r = p.Send(machine, delay);
					if (r.Status == System.Net.NetworkInformation.IPStatus.Success) return true;
					System.Threading.Thread.Sleep(delay);
				}
			}
			catch (Exception) {

			}
			return false;
		}
		
        public static void Initialize()
        {
            // Later calls keep whatever was chosen first, including a Current assigned before
            // Initialize runs.
            if (Current != null) return;
			
            Current = ProductionSettings;

            string testInputFile = @"c:\kdcdata\test.mode";
            if (File.Exists(testInputFile))
            {
                // The content is trimmed and upper-cased, so " always " selects test, while any
                // other text leaves production in place.
                string data = File.ReadAllText(testInputFile).Trim().ToUpper();
                if (data == "ALWAYS")
                {
                    Current = TestSettings;
                    MessageBox.Show("Application will run in test mode.", "Test Mode");
                }
                else if (data == "PROMPT")
                {
                    // OK selects the test settings; Cancel keeps production.
                    if (MessageBox.Show("It is testing application.\nClick 'Cancel' if you want to switch to production application for real work?", "Test Mode", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        Current = TestSettings;
                    }
                }
            }
        }
    }
}
