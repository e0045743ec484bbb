/*
 * Runs one module as a stand-alone WinForms program, named by the single command-line argument.
 * ServerData.json beside the executable is loaded first, so its login user id can be copied into
 * the client's global state. The Outlook services are registered before the module is created, and
 * the created module becomes the main form. The data file is written back whenever the message
 * loop ends.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Outlook.Manager;
using PELDEBEX.Utils.DependencyInjection;

namespace ImportHost
{
    /// <summary>
    /// Does the client's part for the import module: loads the server's data, logs in, registers the services,
    /// opens the module named on the command line and writes the data back when it closes.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Exit code 2 means a wrong argument count; a normal run returns 0.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ImportHost.exe <module name>, e.g. Import.frmImportWizard");
                return 2;
            }

            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.json");
            ServerProvider.Load(dataFile);
            PELDEBEX.Client.Global.Global.LoginUserId = ServerProvider.LoginUserId;

            ApplicationDependencyInjection.Register(services => services
                .AddSingleton<IOutlookAgentAddressService, OutlookAgentAddressService>()
                .AddSingleton<IOutlookProfileService, OutlookProfileService>()
                .AddSingleton<IOutlookContactService, OutlookContactService>()
                .AddSingleton<IOutlookTaskService, OutlookTaskService>());

            // Both calls must come before the first window is created; WinForms throws
            // InvalidOperationException from SetCompatibleTextRenderingDefault once one exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Assembly.Load("PELDEBEX.Client.Import");
            var form = (Form)ModuleInfoCollection.InstanceOf()[args[0]].CreateModule(new LoadOptionsArgs(false), false);
            PELDEBEX.Client.Global.Global.FrmMain = form;
            try
            {
                Application.Run(form);
            }
            finally
            {
                // Because this runs in finally, the data is saved even when the form throws; the
                // exception then still propagates and 0 is not returned.
                ServerProvider.Save(dataFile);
            }

            return 0;
        }
    }
}
