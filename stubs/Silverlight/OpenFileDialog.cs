// Stand-in for the Silverlight runtime: the open-file dialog of System.Windows.Controls. The user answers it
// through the window's reader with the files' paths on one line, separated by spaces; an empty line is Cancel.
namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Browser;

    public enum DialogResult
    {
        OK, Cancel
    }

    public class OpenFileDialog
    {
        public bool EnableMultipleSelection { get; set; }

        public IEnumerable<FileDialogFileInfo> SelectedFiles { get; private set; }

        public DialogResult ShowDialog()
        {
            string line = HtmlPage.Window.Ask("[open files] paths separated by spaces; an empty line cancels");
            string[] paths = (line ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length == 0) return DialogResult.Cancel;
            this.SelectedFiles = paths.Take(this.EnableMultipleSelection ? paths.Length : 1).Select(p => new FileDialogFileInfo(p)).ToList();
            return DialogResult.OK;
        }
    }

    public class FileDialogFileInfo
    {
        private readonly FileInfo file;

        internal FileDialogFileInfo(string path)
        {
            this.file = new FileInfo(path);
        }

        public string Name
        {
            get { return this.file.Name; }
        }

        public Stream OpenRead()
        {
            return this.file.OpenRead();
        }
    }
}
