// The part that Silverlight's build writes from Page.xaml: InitializeComponent loads the .xaml into the page and
// sets a field for each x:Name.
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    public partial class Page : UserControl
    {
        internal Canvas LayoutRoot;
        internal Button cmdAddLink;
        internal Button cmdAddFiles;
        internal ListBox lstFiles;
        internal Canvas canUpload;
        internal Button cmdUpload;
        internal TextBlock txtFiles;
        internal TextBlock txtSize;
        internal Rectangle recProgBarTotal;
        internal Rectangle recProgBarPercent;
        internal TextBlock txtProgTotal;
        internal TextBlock txtProgTime;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ALTAVEX.Silverlight.FileUpload;component/Page.xaml", UriKind.Relative));
            this.LayoutRoot = (Canvas)this.FindName("LayoutRoot");
            this.cmdAddLink = (Button)this.FindName("cmdAddLink");
            this.cmdAddFiles = (Button)this.FindName("cmdAddFiles");
            this.lstFiles = (ListBox)this.FindName("lstFiles");
            this.canUpload = (Canvas)this.FindName("canUpload");
            this.cmdUpload = (Button)this.FindName("cmdUpload");
            this.txtFiles = (TextBlock)this.FindName("txtFiles");
            this.txtSize = (TextBlock)this.FindName("txtSize");
            this.recProgBarTotal = (Rectangle)this.FindName("recProgBarTotal");
            this.recProgBarPercent = (Rectangle)this.FindName("recProgBarPercent");
            this.txtProgTotal = (TextBlock)this.FindName("txtProgTotal");
            this.txtProgTime = (TextBlock)this.FindName("txtProgTime");
        }
    }
}
