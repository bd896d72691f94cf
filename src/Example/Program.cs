/*
 * Initializes the environment, loads the executable's icon, checks for an update, then runs an
 * empty window titled with the version and icon.
 */
using System;
using System.Windows.Forms;
using TELBELIA;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            TELBELIA.Environment.Initialize();
            App.SetIcon(Application.ExecutablePath);
            App.CheckForUpdate();
            Application.Run(new Form() { Text = App.VersionTitle, Icon = App.Icon });
        }
    }
}
