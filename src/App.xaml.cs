/*
 * Starts the Silverlight upload control. On startup it reads the optional "uploadPage" and
 * "filesTextField" init parameters, falls back to defaults for either one that is absent, and
 * passes both to a new Page that becomes the root visual. Any exception that reaches the
 * application is shown to the user as a browser alert with its message.
 */
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class App : Application
    {
        #region Public Members (1)

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        #endregion Public Members
        #region Private Members (3)

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string url = "/UploadHandler.aspx";
            string fileField = "FilesTextField";

            // Keys are matched exactly and case-sensitively, and any other key is ignored.
            foreach (var s in e.InitParams)
            {
                if (s.Key == "uploadPage") url = s.Value;
                if (s.Key == "filesTextField") fileField = s.Value;
            }

            this.RootVisual = new Page(url, fileField);
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            HtmlPage.Window.Alert(e.ExceptionObject.Message);
        }

        #endregion Private Members
    }
}
