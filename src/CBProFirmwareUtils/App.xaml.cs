/*
 * Starts the application and routes its failures to a shared logger. Startup first hooks assembly
 * resolution and AppDomain-wide exception logging, then creates the logger and the wizard window.
 * With a command-line argument, the wizard runs unattended on that argument and the application
 * shuts down; otherwise the window is shown. Missing dependency assemblies are loaded from bytes
 * embedded in resources.
 */
using System;
using System.Windows;
using EVTARA.FIT.Logging;
using System.Reflection;
using System.Windows.Threading;
using CBProFirmwareUtils.Properties;

namespace CBProFirmwareUtils
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set once during startup and read by every handler below; the exit handler checks it for
        /// null before use.
        /// </summary>
        internal static FailSafeLogger Logger;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // These handlers are attached before the window is constructed, so any later load of
            // the listed dependencies can be served from resources.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);

            Logger = new FailSafeLogger();
            Logger.Log("Starting up...");

            WizardWindow win = new WizardWindow();

            if (0 < e.Args.Length)
            {
                // Only leading and trailing quotes are stripped, so an argument of "'job'" becomes
                // job.
                win.Automate(e.Args[0].Trim('\'', '"'));
                // Runs after Automate returns, so in automated mode no window is ever shown.
                Shutdown();
            }
            else
                win.Show();
        }

        private Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The trailing comma limits these matches to exactly these simple names, while the
            // Newtonsoft and DotNetZip checks accept any name with that prefix.
            if (args.Name.StartsWith("WPFToolkit.Extended,"))
                return Assembly.Load(CBProFirmwareUtils.Properties.Resources.WPFToolkit_Extended);
            else if (args.Name.StartsWith("WPFToolkit,"))
                return Assembly.Load(CBProFirmwareUtils.Properties.Resources.WPFToolkit);
            else if (args.Name.StartsWith("Newtonsoft"))
                return Assembly.Load(CBProFirmwareUtils.Properties.Resources.Newtonsoft_Json);
            else if (args.Name.StartsWith("DotNetZip"))
                return Assembly.Load(CBProFirmwareUtils.Properties.Resources.Ionic_Zip);
            // Returning null leaves the load to fail as it would without this handler.
            return null;
        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (Logger != null) Logger.Log("Exited");
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log("Unhandled Exception:\r\n" + e.Exception.ToString());
            // Marking it handled keeps the application running after the message box closes.
            e.Handled = true;
            MessageBox.Show("Unexpected Error:\r\n" + e.Exception.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            // Exception objects that are not of type Exception are not logged.
            if (ex != null) Logger.Log("AppDomain Unhandled Exception:\r\n" + ex.ToString());
        }
    }
}
