/*
 * Hosts the upload list and drives a chunked upload to a server page. The existing file set is
 * read as HTML-encoded XML from a hidden page field. New local files and links are added through a
 * file dialog or a prompt, and the merged list is written back to that field afterwards. Uploading
 * is a callback chain: UploadFile sends a request, request_RequestStreamReady fills the body with
 * the next base64 chunk, and request_ResponseReceived advances the offset, adapts the chunk size
 * and calls UploadFile again. The isUploading flag blocks list edits while the chain runs.
 */
namespace ALTAVEX.Silverlight.FileUpload
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using System.Windows.Browser;
    using System.IO;
    using System.Linq;

    public partial class Page : UserControl
    {
        #region Private Fields (20)

        /// <summary>
        /// Names and URLs currently in the list, used to refuse duplicates.
        /// </summary>
        private List<string> FileNames;
        /// <summary>
        /// Names of existing server files the user removed; FinishUpload marks these for deletion.
        /// </summary>
        private List<string> DeletedFiles;
        private bool isUploading;
        private int totalFiles;
        /// <summary>
        /// Total size in KB of new local files only; links and existing files are not counted.
        /// </summary>
        private double totalSize;
        private HttpRequestResponse request;
        private string uploadUrl;
        private HtmlElement filesField;
        private FileXml fileXml;
        private string uploadPath;
        /// <summary>
        /// Snapshot of the list taken when uploading starts, walked in order by uploadFileIndex.
        /// </summary>
        private FileListItem[] filesUploading;
        private int uploadFileIndex;
        /// <summary>
        /// Byte offset of the next chunk within the current file. lastOffset holds where the last
        /// chunk started, so the difference between the two is the amount just sent.
        /// </summary>
        private int uploadOffset;
        private int lastOffset;
        private double totalUploaded;
        /// <summary>
        /// Bytes per chunk. It starts at 4096 and is adapted between 4096 and 2097152 after each
        /// response.
        /// </summary>
        private int chunkSize;
        /// <summary>
        /// Moment the current request was sent, stored as a TimeSpan of ticks and used to time each
        /// chunk.
        /// </summary>
        private TimeSpan chunkSendTime;
        /// <summary>
        /// Seconds per KB of recent chunks, at most 8, averaged for the time-left estimate.
        /// </summary>
        private Queue<double> lastSecondsPerKb;
        /// <summary>
        /// Stream of the file being sent. It is kept open across chunks and closed when the file
        /// ends or an error response arrives.
        /// </summary>
        private Stream fileStream;
        /// <summary>
        /// Sent to the server as the overwrite flag. It is set when the user chooses to replace a
        /// partial upload and cleared when the next file starts.
        /// </summary>
        private bool overwriteExistingFile;

        #endregion Private Fields

        #region Public Members (1)

        public Page(string uploadPageUrl, string filesField)
        {
            InitializeComponent();

            this.uploadUrl = uploadPageUrl;
            this.filesField = HtmlPage.Document.GetElementById(filesField);

            FileNames = new List<string>();
            DeletedFiles = new List<string>();

            cmdAddFiles.Click += new RoutedEventHandler(cmdAddFiles_Click);
            cmdUpload.Click += new RoutedEventHandler(cmdUpload_Click);
            cmdAddLink.Click += new RoutedEventHandler(cmdAddLink_Click);

            LoadExistingFiles();
        }

        /// <summary>
        /// The main file is chosen automatically only on the first add.
        /// </summary>
        private bool isFirstFileAdd = true;

        #endregion Public Members

        #region Private Members (12)

        /// <summary>
        /// Links go into the list and FileNames but not into the totals, because nothing is
        /// uploaded for them.
        /// </summary>
        private void cmdAddLink_Click(object sender, RoutedEventArgs e)
        {
            if (this.isUploading) return;

            var url = HtmlPage.Window.Prompt("Please enter the URL for the link.");

            if (string.IsNullOrEmpty(url)) return;

            if (FileNames.Contains(url))
            {
                HtmlPage.Window.Alert("The URL already exists in the list.");
                return;
            }

            var item = new FileListItem();
            item.IsLink = true;
            item.FileName = url;
            item.UpdateView();
            item.Deleted += this.item_Deleted;
            lstFiles.Items.Add(item);
            FileNames.Add(url);

            if (lstFiles.Items.Count > 0)
            {
                canUpload.Visibility = System.Windows.Visibility.Visible;
                cmdUpload.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The field value is HTML-decoded before parsing because FinishUpload writes it
        /// HTML-encoded. Its ServerPath becomes the folder prefix for the fileName of every
        /// uploaded chunk.
        /// </summary>
        private void LoadExistingFiles()
        {
            var filesValue = filesField.GetProperty("value").ToString();

            filesValue = HttpUtility.HtmlDecode(filesValue);

            fileXml = FileXml.Deserialize(filesValue);

            uploadPath = fileXml.ServerPath;

            foreach (var file in fileXml.Files)
            {
                var item = new FileListItem();
                item.IsExistingFile = true;
                item.IsMainFile = file.IsPrimary;
                item.FileName = file.FileName;
                // Entries of type Reference are shown as links.
                item.IsLink = file.FileType == FileType.Reference;
                item.UpdateView();
                item.Deleted += this.item_Deleted;
                lstFiles.Items.Add(item);
                FileNames.Add(file.FileName);
            }
        }

        private void cmdUpload_Click(object sender, RoutedEventArgs e)
        {
            if (isUploading) return;

            this.isUploading = true;

            this.UploadFiles();
        }

        /// <summary>
        /// A name already in the list raises an alert and is skipped, while the rest of the
        /// selection is still added.
        /// </summary>
        private void cmdAddFiles_Click(object sender, RoutedEventArgs e)
        {
            if (this.isUploading) return;

            var dialog = new OpenFileDialog();
            dialog.EnableMultipleSelection = true;

            if (dialog.ShowDialog() == DialogResult.Cancel) return;

            FileListItem item;
            foreach (var file in dialog.SelectedFiles)
            {
                if (FileNames.Contains(file.Name))
                {
                    HtmlPage.Window.Alert(string.Format("A file with the name, {0}, is already in the list.", file.Name));
                    continue;
                }

                item = new FileListItem();
                item.SetProperties(file);
                lstFiles.Items.Add(item);
                FileNames.Add(file.Name);

                totalSize += item.FileSize;
                totalFiles++;

                item.Deleted += this.item_Deleted;
            }

            // On the first add, the first item whose name ends in "wmv" becomes the main file. If
            // none does, the first item in the list becomes the main file, and that item may be an
            // existing one.
            if (isFirstFileAdd)
            {
                isFirstFileAdd = false;

                bool found = false;
                foreach (var f in lstFiles.Items.OfType<FileListItem>())
                {
                    if (f.FileName.EndsWith("wmv", StringComparison.InvariantCultureIgnoreCase))
                    {
                        found = true;
                        f.SetMainFile(true);
                        break;
                    }
                }
                if (!found && lstFiles.Items.Count > 0)
                {
                    ((FileListItem)lstFiles.Items[0]).SetMainFile(true);
                }
            }

            UpdateTotals();
            if (lstFiles.Items.Count > 0)
            {
                canUpload.Visibility = System.Windows.Visibility.Visible;
                cmdUpload.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Removing an existing file needs confirmation. The name is recorded in DeletedFiles, and
        /// the hidden field is rewritten at once with onlyExisting set, so new items that are not
        /// yet uploaded stay out of that write.
        /// </summary>
        private void item_Deleted(object sender, EventArgs e)
        {
            if (this.isUploading) return;
            if (sender.GetType() != typeof(FileListItem)) return;

            var item = (FileListItem)sender;

            if (item.IsExistingFile)
            {
                var result = HtmlPage.Window.Confirm("This item has already been uploaded.\n Click OK to remove it from the server.");
                if (!result) return;

                this.DeletedFiles.Add(item.FileName);
                this.FileNames.Remove(item.FileName);
                this.lstFiles.Items.Remove(item);
                this.FinishUpload(false, true);
            }
            else
            {
                // Only new non-link items were added to the totals, so only they are subtracted.
                if (!item.IsLink)
                {
                    this.totalFiles--;
                    this.totalSize -= item.FileSize;
                    this.UpdateTotals();
                }

                FileNames.Remove(item.FileName);
                this.lstFiles.Items.Remove(item);
            }
        }

        private void UpdateTotals()
        {
            this.txtFiles.Text = "Files: " + this.totalFiles;
            this.txtSize.Text = "Size: " + this.totalSize.ToFileSize();
        }

        /// <summary>
        /// Chunk size restarts at 4096 bytes on every run, and the timing history is cleared.
        /// </summary>
        private void UploadFiles()
        {
            this.filesUploading = this.lstFiles.Items.OfType<FileListItem>().ToArray();
            this.uploadFileIndex = 0;
            this.uploadOffset = 0;
            this.lastOffset = 0;
            this.chunkSize = 4096;
            this.lastSecondsPerKb = new Queue<double>();
            this.overwriteExistingFile = false;

            this.UploadFile();
        }

        private void UploadFile()
        {
            // Once the index passes the last item, the run ends and the hidden field is updated
            // with a completion alert.
            if (uploadFileIndex > filesUploading.Length - 1)
            {
                FinishUpload(true, false);
                return;
            }

            // Existing files and links are skipped by recursing to the next index.
            if (filesUploading[uploadFileIndex].IsExistingFile || filesUploading[uploadFileIndex].IsLink)
            {
                this.uploadFileIndex++;
                this.UploadFile();
                return;
            }

            var src = Application.Current.Host.Source.AbsoluteUri;
            src = src.Substring(0, src.IndexOf("/ClientBin")) + uploadUrl;

            this.chunkSendTime = new TimeSpan(DateTime.Now.Ticks);

            // One request object is built and reused for every chunk. A failed send clears it, so
            // the next attempt builds a new one.
            if (request == null)
            {
                this.request = new HttpRequestResponse(src);
                request.ContentType = "text/SilverlightUpload";
                request.RequestStreamReady += this.request_RequestStreamReady;
                request.ResponseReceived += this.request_ResponseReceived;
            }

            try
            {
                request.SendRequest();
            }
            catch (Exception ex)
            {
                request = null;
                isUploading = false;

                HtmlPage.Window.Alert("There was a problem connecting to the upload page:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Marks removed names for deletion and recomputes every primary flag from the list. Unless
        /// onlyExisting is set, it also appends a Save entry for each new item. The XML is then
        /// written to the field with line breaks removed and HTML encoding applied.
        /// </summary>
        private void FinishUpload(bool showMessage, bool onlyExisting)
        {
            if (filesField == null) return;

            foreach (var item in this.fileXml.Files)
            {
                if (this.DeletedFiles.Contains(item.FileName)) item.FileAction = FileAction.Delete;
                // Primary flags are cleared first so that only the current main file ends up
                // marked.
                item.IsPrimary = false;
            }

            foreach (var item in this.lstFiles.Items.OfType<FileListItem>())
            {
                if (item.IsExistingFile && item.IsMainFile)
                {
                    foreach (var file in this.fileXml.Files)
                    {
                        if (item.FileName == file.FileName) file.IsPrimary = true;
                    }
                }
                else if (!onlyExisting && !item.IsExistingFile)
                {
                    var file = new FileData();
                    file.FileAction = FileAction.Save;
                    file.FileType = item.IsLink ? FileType.Reference : FileType.Local;
                    file.FileName = item.FileName;
                    file.IsPrimary = item.IsMainFile;
                    this.fileXml.Files.Add(file);
                }
            }

            var xml = FileXml.Serialize(this.fileXml);

            xml = xml.Replace("\n", string.Empty).Replace("\r", string.Empty);
            xml = HttpUtility.HtmlEncode(xml);

            filesField.SetAttribute("value", xml);

            if (showMessage) HtmlPage.Window.Alert("Uploading is Complete.\nYou can now continue saving the item.");
        }

        /// <summary>
        /// Builds the form-style body for one chunk when the request stream is ready. offset is
        /// captured before uploadOffset advances, so the body names where this chunk starts.
        /// </summary>
        private void request_RequestStreamReady(object sender, HttpResponseArgs e)
        {
            var file = filesUploading[uploadFileIndex];

            int currentChunkSize = this.chunkSize;

            this.lastOffset = this.uploadOffset;

            var offset = this.uploadOffset.ToString();

            bool isEof = false;

            if (this.fileStream == null)
            {
                this.fileStream = file.FileInfo.OpenRead();
            }

            // The last chunk is cut to the bytes left. For example, a 10000-byte file at offset
            // 8192 with a 4096-byte chunk size sends 1808 bytes and sets isEof to true.
            if (this.uploadOffset + currentChunkSize >= this.fileStream.Length)
            {
                isEof = true;
                var bytesRemaining = (int)this.fileStream.Length - this.uploadOffset;
                currentChunkSize = currentChunkSize < bytesRemaining ? currentChunkSize : bytesRemaining;
            }

            var buffer = new byte[currentChunkSize];
            this.fileStream.Seek(this.uploadOffset, SeekOrigin.Begin);
            this.fileStream.Read(buffer, 0, currentChunkSize);
            var data = Convert.ToBase64String(buffer, 0, currentChunkSize);

            this.uploadOffset += currentChunkSize;

            // fileName is the server path from the XML joined with the item's file name.
            e.Body = string.Format("fileName={0}&data={1}&offset={2}&isEof={3}&overwrite={4}",
                System.IO.Path.Combine(uploadPath, file.FileName), data, offset, isEof.ToString().ToLower(), overwriteExistingFile.ToString().ToLower());
        }

        /// <summary>
        /// The response body is a set of key=value pairs separated by ampersands. Unless success is
        /// "true", the error is URL-decoded and shown, the run stops and the stream is closed.
        /// </summary>
        private void request_ResponseReceived(object sender, HttpResponseArgs e)
        {
            var response = ParseParameters(e.Body);

            if (!response.ContainsKey("success") || response["success"] != "true")
            {
                if (response.ContainsKey("error"))
                {
                    HtmlPage.Window.Alert("Upload Error: \n" + HttpUtility.UrlDecode(response["error"]));
                }
                else
                {
                    HtmlPage.Window.Alert("An unkown error occured during upload.");
                }

                this.isUploading = false;
                if (this.fileStream != null) this.fileStream.Close();
                this.fileStream = null;
            }
            else
            {
                // nextOffset is the byte offset the server reports it expects next.
                var serverOffset = int.Parse(response["nextOffset"]);

                var file = filesUploading[uploadFileIndex];

                // Progress compares uploadOffset with FileSize, both in KB. For example, 2048
                // bytes sent of an 8 KB file gives 0.25.
                var kb = uploadOffset / 1024.0;
                file.UpdatePercentComplete(kb / file.FileSize);

                var kbSent = kb - lastOffset / 1024.0;
                this.totalUploaded += kbSent;

                this.UpdatePercentComplete(this.totalUploaded);

                // When the file is finished, the index moves to the next file, the offset resets
                // and the overwrite flag is cleared.
                if (kb >= file.FileSize)
                {
                    this.uploadFileIndex++;
                    this.uploadOffset = 0;
                    this.overwriteExistingFile = false;

                    if (this.fileStream != null)
                    {
                        this.fileStream.Close();
                        this.fileStream = null;
                    }
                }
                else if (serverOffset > uploadOffset)
                {
                    // A server offset ahead of ours means part of the file is already stored. OK
                    // jumps to the server offset and counts the skipped bytes as uploaded. Cancel
                    // restarts at zero with overwrite set and takes back what was counted for this
                    // file.
                    var result = HtmlPage.Window.Confirm(string.Format("The file, {0}, has been partially uploaded. Click OK to resume this upload, or CANCEL to replace it.", file.FileName));
                    if (result)
                    {
                        this.totalUploaded += (serverOffset - uploadOffset) / 1024.0;
                        this.UpdatePercentComplete(this.totalUploaded);

                        this.uploadOffset = serverOffset;
                    }
                    else
                    {
                        this.overwriteExistingFile = true;
                        this.totalUploaded -= this.uploadOffset / 1024.0;
                        this.uploadOffset = 0;
                    }
                }

                // A chunk answered in under a second doubles the size, up to 2 MB, and one taking
                // over two seconds halves it, down to 4 KB. For example, 4096 becomes 8192 after a
                // fast reply.
                var sendDuration = new TimeSpan(DateTime.Now.Ticks) - chunkSendTime;

                if (uploadOffset > 0 && sendDuration.TotalSeconds < 1)
                {
                    this.chunkSize *= 2;
                    if (this.chunkSize > 2097152) this.chunkSize = 2097152;
                }
                else if (uploadOffset > 0 && sendDuration.TotalSeconds > 2)
                {
                    this.chunkSize /= 2;
                    if (this.chunkSize < 4096) this.chunkSize = 4096;
                }

                this.UploadFile();
            }
        }

        /// <summary>
        /// size is the number of KB uploaded so far, and the percent and the time left are both
        /// measured against totalSize.
        /// </summary>
        private void UpdatePercentComplete(double size)
        {
            var percent = size / this.totalSize;

            recProgBarPercent.Width = recProgBarTotal.Width * percent;
            this.txtProgTotal.Text = "Complete: " + percent.ToString("##%");

            var chunkUploadTime = new TimeSpan(DateTime.Now.Ticks) - this.chunkSendTime;

            // chunkSize / 1024 is integer division, so a 4096-byte chunk counts as 4 KB.
            var secondsPerKb = chunkUploadTime.TotalSeconds / (this.chunkSize / 1024);

            // Keeping only the last 8 samples smooths the estimate. Time left is the average
            // seconds per KB times the KB remaining. For example, 0.5 s/KB with 300 KB left gives
            // 150, shown as "2min 30sec".
            if (lastSecondsPerKb.Count >= 8) lastSecondsPerKb.Dequeue();
            lastSecondsPerKb.Enqueue(secondsPerKb);

            var avgSeconds = lastSecondsPerKb.Average();
            var timeLeft = (int)(avgSeconds * (totalSize - size));
            if (timeLeft >= 60)
            {
                txtProgTime.Text = string.Format("Time Left: {0}min {1}sec", (timeLeft / 60).ToString(), (timeLeft % 60).ToString());
            }
            else
            {
                txtProgTime.Text = string.Format("Time Left: {0} seconds", timeLeft.ToString());
            }
        }

        /// <summary>
        /// Splits on '&amp;' and then on '='. Each pair needs an '=' and each key may appear only
        /// once, since pair[1] throws when the '=' is missing and Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        private Dictionary<string, string> ParseParameters(string parameters)
        {
            var dict = new Dictionary<string, string>();

            foreach (var parameter in parameters.Split('&'))
            {
                var pair = parameter.Split('=');
                dict.Add(pair[0], pair[1]);
            }
            return dict;
        }

        #endregion Private Members
    }
}
