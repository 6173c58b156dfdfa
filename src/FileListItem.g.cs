// The part that Silverlight's build writes from FileListItem.xaml: InitializeComponent loads the .xaml into the
// row and sets a field for each x:Name.
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    public partial class FileListItem : UserControl
    {
        internal Grid LayoutRoot;
        internal RadioButton rdoMainFile;
        internal TextBlock txtName;
        internal Rectangle recTotal;
        internal Rectangle recComplete;
        internal TextBlock txtSize;
        internal Image cmdDelete;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ALTAVEX.Silverlight.FileUpload;component/FileListItem.xaml", UriKind.Relative));
            this.LayoutRoot = (Grid)this.FindName("LayoutRoot");
            this.rdoMainFile = (RadioButton)this.FindName("rdoMainFile");
            this.txtName = (TextBlock)this.FindName("txtName");
            this.recTotal = (Rectangle)this.FindName("recTotal");
            this.recComplete = (Rectangle)this.FindName("recComplete");
            this.txtSize = (TextBlock)this.FindName("txtSize");
            this.cmdDelete = (Image)this.FindName("cmdDelete");
        }
    }
}
