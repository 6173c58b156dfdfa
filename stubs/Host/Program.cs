// Stand-in for the browser around the Silverlight plug-in, on the console: it starts the upload page's replacement
// and the page with the plug-in, prints alerts and questions, reads the user's answers and commands, and raises
// Exit on quit.
namespace UploadHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows.Browser;

    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "--port", "8080" },
                { "--uploads", "uploads" },
                { "--files", "stubs/Host/sample.xml" },
                { "--field", "FilesTextField" },
                { "--params", "uploadPage=/UploadHandler.aspx,filesTextField=FilesTextField" },
            };
            for (int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
            int port = int.Parse(options["--port"]);

            var lines = new ConsoleLines();
            HtmlPage.Window.In = lines;
            HtmlPage.Window.Out = Console.Out;
            var uploadPage = new UploadPage(port, options["--uploads"]);
            uploadPage.Start();
            var host = new PluginHost(port, options["--field"], File.ReadAllText(options["--files"]), options["--params"]);
            Console.WriteLine(host.Show());

            string command;
            while ((command = lines.ReadCommand()) != null && command.Trim() != "quit")
            {
                string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 1 && words[0] == "show")
                    Console.WriteLine(host.Show());
                else if (words.Length < 2 || words.Length > 3 || words[0] != "click")
                    Console.WriteLine("commands: click NAME [N], show, quit");
                else if (!host.Click(words[1], words.Length == 3 ? int.Parse(words[2]) : 1))
                    Console.WriteLine("no such element: " + string.Join(" ", words, 1, words.Length - 1));
            }

            host.App.RaiseExit();
            uploadPage.Stop();
        }

        // The typed lines: a question that the page asks, on any thread, takes the next line before the command loop.
        private class ConsoleLines : TextReader
        {
            private readonly Queue<string> lines = new Queue<string>();
            private int questions;
            private bool closed;

            public ConsoleLines()
            {
                new Thread(this.ReadConsole) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Only ReadLine is overridden, so Read and Peek keep TextReader's base result of -1
            /// and only whole-line reads get the typed text.
            /// </summary>
            public override string ReadLine()
            {
                return this.Take(true);
            }

            public string ReadCommand()
            {
                return this.Take(false);
            }

            private void ReadConsole()
            {
                string line;
                do
                {
                    line = Console.ReadLine();
                    lock (this.lines)
                    {
                        if (line == null) this.closed = true; else this.lines.Enqueue(line);
                        Monitor.PulseAll(this.lines);
                    }
                }
                while (line != null);
            }

            private string Take(bool question)
            {
                lock (this.lines)
                {
                    if (question) this.questions++;
                    while (!this.closed && (this.lines.Count == 0 || (!question && this.questions > 0))) Monitor.Wait(this.lines);
                    if (question) this.questions--;
                    Monitor.PulseAll(this.lines);
                    return this.lines.Count > 0 ? this.lines.Dequeue() : null;
                }
            }
        }
    }
}
