/*
 * Runs the Silverlight application. The constructor attaches the startup, exit and
 * unhandled-exception handlers before loading the XAML. At startup the BookDocument init parameter
 * becomes the path for a ZoomPage, which is shown as the root visual. When no debugger is
 * attached, an unhandled error is marked handled and later thrown again as a JavaScript Error in
 * the host page.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenbedex.Silverlight.MyPageViewer
{
    public partial class App : Application
    {

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();

        }
        
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            try
            {
                // Throws if the BookDocument init parameter is absent, which the catch turns into an
                // alert; any other failure goes on to Application_UnhandledException.
                string path = e.InitParams["BookDocument"];
                ZoomPage mainPage = new ZoomPage(path);
                this.RootVisual = mainPage;

            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                HtmlPage.Window.Alert("ブックが指定されていません");
            }
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached, the exception is left unhandled so the debugger can break
            // on it.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                // The report is queued on the dispatcher, so it runs after this handler has
                // returned.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The message is placed inside a double-quoted JavaScript string, so backslashes
                // are doubled, double quotes become single quotes, and each CR, LF or CRLF becomes
                // a literal \n. For example, a path C:\a becomes C:\\a.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
