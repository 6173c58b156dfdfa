// Stand-in for the site's upload page (/UploadHandler.aspx): a small working replacement on HttpListener at
// 127.0.0.1 that stores, under an upload folder, the chunks that Page posts.
namespace UploadHost
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    public class UploadPage
    {
        private static readonly string[] Fields = { "fileName", "data", "offset", "isEof", "overwrite" };

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public UploadPage(int port, string folder)
        {
            this.folder = Path.GetFullPath(folder);
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // Stop closed the listener.
                    return;
                }

                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(this.Store(body));
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        // The body is "fileName=..&data=<base64>&offset=..&isEof=..&overwrite=..", not URL-encoded. The chunk is
        // written at its offset, and the answer gives the stored length, which tells Page of a partial upload.
        private string Store(string body)
        {
            try
            {
                var fields = body.Split('&').Select(pair => pair.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : string.Empty);
                string missing = Fields.FirstOrDefault(name => !fields.ContainsKey(name));
                if (missing != null) throw new InvalidDataException("The field " + missing + " is missing.");

                string path = Path.GetFullPath(Path.Combine(this.folder, fields["fileName"]));
                if (!path.StartsWith(this.folder + Path.DirectorySeparatorChar)) throw new InvalidDataException("The file name leaves the upload folder.");
                byte[] data = Convert.FromBase64String(fields["data"]);
                long offset = long.Parse(fields["offset"]);

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var file = new FileStream(path, FileMode.OpenOrCreate))
                {
                    if (offset == 0 && bool.Parse(fields["overwrite"])) file.SetLength(0);
                    if (offset > file.Length) throw new InvalidDataException("The offset is past the stored length.");
                    file.Position = offset;
                    file.Write(data, 0, data.Length);
                    return "success=true&nextOffset=" + file.Length;
                }
            }
            catch (Exception ex)
            {
                return "success=false&error=" + WebUtility.UrlEncode(ex.Message);
            }
        }
    }
}
