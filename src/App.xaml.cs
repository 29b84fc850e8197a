using System;
using System.IO;
using System.Security.Principal;
using System.Windows;

namespace NORLEVEL
{
    /// <summary>
    /// Starts AMC: prepares the log, then opens the main console (StartupUri).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Global.APPNAME));
            Log.Initialize();
            Log.Trace(Global.APPNAME + " - NORLEVEL Launched by " + WindowsIdentity.GetCurrent().Name);
            base.OnStartup(e);
        }
    }
}
