// The part that Silverlight's build writes from App.xaml: InitializeComponent loads the .xaml into the application.
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Windows;

    public partial class App : Application
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ALTAVEX.Silverlight.FileUpload;component/App.xaml", UriKind.Relative));
        }
    }
}
