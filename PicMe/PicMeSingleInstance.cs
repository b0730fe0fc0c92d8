using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace PicMe
{
    /// <summary>
    /// Runs the main form as a single instance: a later launch hands its whole command line, exe
    /// path first, to the handler in the running one and then ends.
    /// </summary>
    class PicMeSingleInstance : WindowsFormsApplicationBase
    {
        public static void Run(Form mainForm, StartupNextInstanceEventHandler handler)
        {
            PicMeSingleInstance app = new PicMeSingleInstance();
            app.IsSingleInstance = true;
            app.MainForm = mainForm;
            app.StartupNextInstance += handler;
            app.Run(Environment.GetCommandLineArgs());
        }
    }
}
