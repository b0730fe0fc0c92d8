/*
 * Starts the application either as an updater or as a single-instance viewer. When an update is
 * pending, it runs the setup program silently into the folder that holds this executable and exits
 * without showing a window. Otherwise it runs the main form, and later launches hand their command
 * line to the instance already running.
 */
using System;
using System.Windows.Forms;

using System.Diagnostics;
using Microsoft.VisualBasic.ApplicationServices;
using System.Reflection;
using System.IO;


namespace PicMe
{
    static class Program
    {
        private static PicMeForm mainForm;

        [STAThread]
        static void Main()
        {
            // Check for an update
            if (PicMeUtils.UpdateNotifier.UpdateAvailable)
            {
                string selfLocation = Assembly.GetExecutingAssembly().Location;
                DirectoryInfo parent = Directory.GetParent(selfLocation);
                // For an executable in folder X this gives "/S /D=X".
                string arguments = "/S /D="+parent.FullName;

                // Invoke the installer
                // /S       start installer silently
                // /D       specify install directory
                System.Diagnostics.Process.Start(PicMeUtils.UpdateNotifier.SetupFile, arguments);
            } 
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                mainForm = new PicMeForm();
                PicMeSingleInstance.Run(mainForm, new StartupNextInstanceEventHandler(StartupNextInstanceHandler));
            }
        }

        /// <summary>
        /// Runs in the first instance each time the program is launched again. It always brings the
        /// window forward, but a command line with a single entry is not passed to the form.
        /// </summary>
        private static void StartupNextInstanceHandler(object sender, StartupNextInstanceEventArgs e)
        {
            e.BringToForeground = true;
            Debug.WriteLine("StartupNextInstanceHandler");
            if (e.CommandLine.Count > 1)
            {
                string[] strings = new string[e.CommandLine.Count];
                e.CommandLine.CopyTo(strings, 0);
                mainForm.ProcessCommandLine(strings);
            }
        }
    }
}
