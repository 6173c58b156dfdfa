/*
 * Represents one row of the upload list: a locally picked file, an already uploaded file or a
 * link. It also formats sizes for display. The radio button keeps IsMainFile in step with the
 * user's clicks, and the delete button raises Deleted for the owning list to handle. FileSize is
 * held in kilobytes, and ToFileSize scales it to bytes, KB, MB or GB.
 */
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class FileListItem : UserControl
    {
        #region Public Members (2)

        public FrameworkElement control;

        public FileListItem()
        {
            this.InitializeComponent();

            rdoMainFile.Checked += (sender, e) =>
                {
                    this.IsMainFile = true;
                };

            rdoMainFile.Unchecked += (sender, e) =>
                {
                    this.IsMainFile = false;
                };

            cmdDelete.MouseLeftButtonUp += (sender, e) =>
                {
                    if (Deleted != null)
                        Deleted(this, EventArgs.Empty);
                };
        }

        public event EventHandler<EventArgs> Deleted;

        #endregion Public Members

        #region Public Properties (7)

        public string FileName { get; set; }

        public double FileSize { get; set; }

        public System.Windows.Controls.FileDialogFileInfo FileInfo { get; set; }

        public bool IsMainFile { get; set; }

        public double PercentComplete { get; set; }

        public bool IsExistingFile { get; set; }

        public bool IsLink { get; set; }

        #endregion Public Properties

        #region Public Methods (4)

        /// <summary>
        /// The size comes from opening the file and reading its stream length. For example,
        /// 3,072,000 bytes gives a FileSize of 3000 KB and the text "2.9 MB".
        /// </summary>
        public void SetProperties(System.Windows.Controls.FileDialogFileInfo fileInfo)
        {
            this.FileInfo = fileInfo;
            this.FileName = fileInfo.Name;
            using (var stream = fileInfo.OpenRead())
            {
                this.FileSize = stream.Length / 1024.0;
                stream.Close();
            }

            txtName.Text = this.FileName;
            txtSize.Text = this.FileSize.ToFileSize();
        }

        public void UpdateView()
        {
            txtName.Text = this.FileName;
            // Zero means no size is known, as for items built without SetProperties, so the size
            // text is left blank.
            txtSize.Text = this.FileSize == 0 ? string.Empty : this.FileSize.ToFileSize();
            // Existing files and links are never uploaded, so their progress bars are hidden.
            // Their main-file flag is pushed to the radio button here, while new files get it
            // through SetMainFile.
            if (this.IsExistingFile || this.IsLink)
            {
                if (this.IsMainFile)
                    rdoMainFile.IsChecked = true;

                recComplete.Visibility = System.Windows.Visibility.Collapsed;
                recTotal.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void UpdatePercentComplete(double percent)
        {
            this.PercentComplete = percent;
            // percent is a fraction from 0 to 1, not 0 to 100. For example, 0.25 with a 200-wide
            // total bar gives a width of 50.
            recComplete.Width = (int)(recTotal.Width * percent);
        }

        public void SetMainFile(bool value)
        {
            rdoMainFile.IsChecked = value;
            this.IsMainFile = value;
        }

        #endregion Public Methods
    }

    public static class ExtensionMethods
    {
        #region Public Methods (1)

        /// <summary>
        /// d is in kilobytes. Below 1 it shows whole bytes, below 1024 whole KB, and above that MB
        /// or GB with one decimal. For example, 0.5 gives "512 Bytes" and 1536 gives "1.5 MB".
        /// </summary>
        public static string ToFileSize(this double d)
        {
            if (d < 1)
            {
                var b = d * 1024;
                return b.ToString("# Bytes");
            }
            else if (d < 1024)
            {
                return d.ToString("# KB");
            }
            else if (d < 1024 * 1024)
            {
                var mb = d / 1024;
                return mb.ToString("#.# MB");
            }
            else
            {
                var gb = d / (1024 * 1024);
                return gb.ToString("#.# GB");
            }
        }

        #endregion Public Methods
    }

}
