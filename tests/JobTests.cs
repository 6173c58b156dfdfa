/*
 * Runs the upload page from end to end through PluginHost. Each test queues the user's replies in
 * HtmlPage.Window.In, clicks elements by name and then checks three things: what Show prints, what
 * the window wrote to the screen, and what the replacement upload page stored. It also reads back
 * the FileXml in the hidden field. Every prompt, confirm and file dialog takes the next line of
 * the reply script, so the lines must follow the order of the questions that the clicks raise.
 * Upload polls the screen for the alert that ends an upload before any later checks run.
 */
namespace ALTAVEX.Silverlight.FileUpload.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Browser;
    using UploadHost;
    using Xunit;

    // Each test starts App as the host does, with the upload page's replacement on a free loopback port. The
    // stand-in's statics are shared, so the tests of this class run one at a time.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// These two existing entries are always rows 1 and 2, so the files a test adds start at
        /// row 3. Because of them, the FileXml written back lists the added entries after the first
        /// two.
        /// </summary>
        private const string Sample = "<FileXml><ServerPath>items/42</ServerPath><ClientUrl>/files/</ClientUrl><Files>"
            + "<File IsPrimary=\"true\" FileType=\"Local\" FileAction=\"Save\">manual.pdf</File>"
            + "<File IsPrimary=\"false\" FileType=\"Reference\" FileAction=\"Save\">http://localhost/help.html</File></Files></FileXml>";

        /// <summary>
        /// The local files to pick and, under uploads, what the upload page stores both go in a new
        /// temporary folder for each test, which Dispose deletes.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter screen = new StringWriter();
        /// <summary>
        /// Each test instance gets its own port, so the listener of an earlier test cannot answer
        /// this one's requests.
        /// </summary>
        private readonly int port = FreePort();
        private readonly UploadPage uploadPage;
        private readonly string clip;
        private readonly string notes;

        public JobTests()
        {
            this.uploadPage = new UploadPage(this.port, Path.Combine(this.folder, "uploads"));
            this.uploadPage.Start();
            this.clip = this.MakeFile("clip.wmv", 10000);
            this.notes = this.MakeFile("notes.txt", 6000);
            // Screen locks on this same synchronized wrapper, so it reads the text between writes
            // that may come from another thread.
            HtmlPage.Window.Out = TextWriter.Synchronized(this.screen);
        }

        private string Screen
        {
            get { lock (HtmlPage.Window.Out) return this.screen.ToString(); }
        }

        public void Dispose()
        {
            this.uploadPage.Stop();
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void StartListsTheFieldsFilesAndAlertsAMissingField()
        {
            // With an empty reply script nothing is asked. The field's primary entry shows its
            // radio button checked.
            string show = this.Start(string.Empty).Show();
            Assert.Contains("row 1: (*)  manual.pdf  [cmdDelete]", show);
            Assert.Contains("row 2: ( )  http://localhost/help.html  [cmdDelete]", show);

            // The document always holds FilesTextField, so naming Missing in the init params
            // points the page at an element it cannot find. The test expects the failure as an
            // alert with the NullReferenceException message.
            this.Start(string.Empty, field: "Missing");
            Assert.Contains("[alert] Object reference not set", this.Screen);
        }

        [Fact]
        public void AddFilesListsThemWithTotalsAndPicksTheWmvAsMain()
        {
            // Replies in order: the first dialog picks notes and clip. The second picks notes
            // again and a new manual.pdf. The empty third line cancels the third dialog.
            var host = this.Start(this.notes + " " + this.clip + "\n" + this.notes + " " + this.MakeFile("manual.pdf", 100) + "\n\n");
            host.Click("cmdAddFiles", 1);
            string show = host.Show();
            Assert.Contains("row 1: ( )  manual.pdf", show);
            // Files and Size count only the added rows: 6000 + 10000 bytes is expected as 16 KB,
            // and notes.txt's 6000 bytes alone as 6 KB.
            Assert.Contains("row 3: ( )  notes.txt  recTotal=110  recComplete=0  6 KB", show);
            Assert.Contains("row 4: (*)  clip.wmv", show);
            Assert.Contains("[cmdUpload]\nFiles: 2\nSize: 16 KB", show);

            // The second pick holds only names already listed (notes.txt, and manual.pdf from the
            // field), so each is alerted and the list must equal the earlier Show. The third click
            // is cancelled.
            host.Click("cmdAddFiles", 1);
            host.Click("cmdAddFiles", 1);
            Assert.Contains("[alert] A file with the name, notes.txt, is already in the list.", this.Screen);
            Assert.Contains("[alert] A file with the name, manual.pdf, is already in the list.", this.Screen);
            Assert.Equal(show, host.Show());
        }

        [Fact]
        public void AddLinkListsTheUrlOnce()
        {
            // The empty second reply adds nothing and the third repeats the URL. No row 4 shows
            // that neither of them added a row.
            var host = this.Start("http://localhost/a\n\nhttp://localhost/a\n");
            host.Click("cmdAddLink", 1);
            host.Click("cmdAddLink", 1);
            host.Click("cmdAddLink", 1);
            string show = host.Show();
            Assert.Contains("row 3: ( )  http://localhost/a  [cmdDelete]", show);
            Assert.DoesNotContain("row 4", show);
            Assert.Contains("[alert] The URL already exists in the list.", this.Screen);
        }

        [Fact]
        public void CheckingAnotherMainFileUnchecksTheFirstAndMarksItAlone()
        {
            var host = this.Start(this.notes + " " + this.clip + "\n");
            host.Click("cmdAddFiles", 1);
            // The first rdoMainFile belongs to manual.pdf's row. Checking it must clear clip.wmv's
            // mark, which the add had set.
            host.Click("rdoMainFile", 1);
            Assert.Contains("row 4: ( )  clip.wmv", host.Show());

            this.Upload(host, "Uploading is Complete");
            Assert.Equal(new[] { "manual.pdf" }, Field(host).Files.Where(f => f.IsPrimary).Select(f => f.FileName));
        }

        [Fact]
        public void RemoveDropsANewRowAndAsksBeforeMarkingAnExistingOneDeleted()
        {
            // The replies after the file pick are for the two confirms that removing manual.pdf
            // asks: Cancel first, then OK.
            var host = this.Start(this.notes + " " + this.clip + "\nCancel\nOK\n");
            host.Click("cmdAddFiles", 1);
            // Row 3 is notes.txt, which was only just added, so it goes without a question and the
            // totals drop to clip.wmv's 10000 bytes, shown as 10 KB.
            host.Click("cmdDelete", 3);
            string show = host.Show();
            Assert.DoesNotContain("notes.txt", show);
            Assert.Contains("Files: 1\nSize: 10 KB", show);

            // The first removal of the field's entry gets Cancel and the row stays. The second
            // gets OK, and the row leaves the list while the field keeps the entry with FileAction
            // Delete.
            host.Click("cmdDelete", 1);
            Assert.Contains("row 1: ( )  manual.pdf", host.Show());
            host.Click("cmdDelete", 1);
            Assert.Contains("row 1: ( )  http://localhost/help.html", host.Show());
            Assert.Equal(FileAction.Delete, Field(host).Files.Single(f => f.FileName == "manual.pdf").FileAction);
        }

        [Fact]
        public void UploadStoresTheFilesAndWritesThemAndTheLinkToTheField()
        {
            var host = this.Start(this.notes + " " + this.clip + "\nhttp://localhost/a\n");
            host.Click("cmdAddFiles", 1);
            host.Click("cmdAddLink", 1);
            this.Upload(host, "[alert] Uploading is Complete.");

            Assert.Equal(File.ReadAllBytes(this.clip), File.ReadAllBytes(this.Stored("clip.wmv")));
            Assert.Equal(File.ReadAllBytes(this.notes), File.ReadAllBytes(this.Stored("notes.txt")));
            // Skip(2) passes over the sample's entries. The added entries follow in list order,
            // with clip.wmv as the only new primary.
            Assert.Equal(
                new[] { "notes.txt Local Save False", "clip.wmv Local Save True", "http://localhost/a Reference Save False" },
                Field(host).Files.Skip(2).Select(f => f.FileName + " " + f.FileType + " " + f.FileAction + " " + f.IsPrimary));
            // Both this test and the resume test expect this bar width once the upload is
            // complete.
            Assert.Contains("recProgBarPercent=480", host.Show());
        }

        /// <summary>
        /// OK is expected to resume and Cancel to start over. Each stored part is chosen so that
        /// only the matching action ends with a full copy of the clip.
        /// </summary>
        [Theory]
        [InlineData("OK", true)]
        [InlineData("Cancel", false)]
        public void APartlyStoredFileIsResumedOrReplaced(string answer, bool storedPartIsTheFiles)
        {
            // Half of the clip's 10000 bytes already lie where the upload page stores it. Either
            // they are its real first 5000 bytes, which resuming at offset 5000 completes, or they
            // are 5000 zero bytes, which only a write from offset 0 with overwrite replaces.
            Directory.CreateDirectory(Path.GetDirectoryName(this.Stored("clip.wmv")));
            File.WriteAllBytes(this.Stored("clip.wmv"), storedPartIsTheFiles ? File.ReadAllBytes(this.clip).Take(5000).ToArray() : new byte[5000]);
            var host = this.Start(this.clip + "\n" + answer + "\n");
            host.Click("cmdAddFiles", 1);
            this.Upload(host, "Uploading is Complete");

            Assert.Contains("[confirm] The file, clip.wmv, has been partially uploaded.", this.Screen);
            Assert.Equal(File.ReadAllBytes(this.clip), File.ReadAllBytes(this.Stored("clip.wmv")));
            Assert.Contains("recProgBarPercent=480", host.Show());
        }

        [Fact]
        public void UploadErrorsAreAlertedAndTheUploadCanBeTriedAgain()
        {
            // With ServerPath ../outside the file name resolves to the temp folder's outside
            // directory, not under uploads, so the upload page refuses it with its error message.
            var host = this.Start(this.clip + "\n", Sample.Replace("items/42", "../outside"));
            host.Click("cmdAddFiles", 1);
            this.Upload(host, "Upload Error");
            Assert.Contains("[alert] Upload Error: \nThe file name leaves the upload folder.", this.Screen);

            // Tried again, the page answers with the error field alone.
            this.uploadPage.Stop();
            // This listener answers a single request with error=Disk+full and no success field.
            // The test expects the + to be read as a space in the alert.
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + this.port + "/");
                listener.Start();
                listener.GetContextAsync().ContinueWith(context =>
                {
                    context.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("error=Disk+full"));
                    context.Result.Response.Close();
                });
                this.Upload(host, "Disk full");
                Assert.Contains("[alert] Upload Error: \nDisk full", this.Screen);
            }
        }

        /// <summary>
        /// Checks that HttpRequestResponse sends the headers, the content type and the body set in
        /// RequestStreamReady, then raises ResponseReceived with the reply body.
        /// </summary>
        [Fact]
        public async Task SendRequestPostsTheHeadersAndBodyAndRaisesTheAnswer()
        {
            using (var listener = new HttpListener())
            {
                int port = FreePort();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var request = new HttpRequestResponse("http://127.0.0.1:" + port + "/page");
                request.ContentType = "text/test";
                request.Headers = new Dictionary<string, string> { { "X-Item", "42" } };
                request.RequestStreamReady += (sender, e) => e.Body = "a=1&b=2";
                var answer = new TaskCompletionSource<string>();
                request.ResponseReceived += (sender, e) => answer.SetResult(e.Body);
                // SendRequest is called before the blocking GetContext below, so it has to return
                // before the answer arrives. WaitAsync keeps a lost answer from hanging the test
                // beyond ten seconds.
                request.SendRequest();

                var context = listener.GetContext();
                Assert.Equal("42", context.Request.Headers["X-Item"]);
                Assert.Equal("text/test", context.Request.ContentType);
                Assert.Equal("a=1&b=2", new StreamReader(context.Request.InputStream).ReadToEnd());
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("success=true"));
                context.Response.Close();
                Assert.Equal("success=true", await answer.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
        }

        /// <summary>
        /// Port 0 lets the system choose an unused loopback port. The probe is stopped again so the
        /// HttpListener can bind to that port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The host stores the FileXml HTML-encoded in the field's value, so it is decoded before
        /// Deserialize.
        /// </summary>
        private static FileXml Field(PluginHost host)
        {
            return FileXml.Deserialize(HttpUtility.HtmlDecode((string)host.Field.GetProperty("value")));
        }

        /// <summary>
        /// The element id is fixed as FilesTextField, while field only changes the init param. Each
        /// call replaces the window's reader, so answers is the whole reply script for this host.
        /// </summary>
        private PluginHost Start(string answers, string fileXml = Sample, string field = "FilesTextField")
        {
            HtmlPage.Window.In = new StringReader(answers);
            return new PluginHost(this.port, "FilesTextField", fileXml, "uploadPage=/UploadHandler.aspx,filesTextField=" + field);
        }

        private void Upload(PluginHost host, string alert)
        {
            host.Click("cmdUpload", 1);
            // The loop waits up to 300 × 100 ms, 30 seconds, and returns without failing if the
            // text never shows, which leaves the caller's assertions to fail.
            for (int i = 0; i < 300 && !this.Screen.Contains(alert); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Seeding Random with the length gives the same bytes on every run for a given size.
        /// </summary>
        private string MakeFile(string name, int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            string path = Path.Combine(this.folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// This path matches the upload folder plus the sample's ServerPath items/42, where a
        /// stored file is expected to appear.
        /// </summary>
        private string Stored(string name)
        {
            return Path.Combine(this.folder, "uploads", "items", "42", name);
        }
    }
}
