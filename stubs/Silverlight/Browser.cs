// Stand-in for the Silverlight runtime: System.Windows.Browser, the web page around the plug-in. The host puts
// the page's elements in the document and gives the window the reader and writer through which the user sees
// alerts and answers prompts, confirms and the open-file dialog.
namespace System.Windows.Browser
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    public static class HtmlPage
    {
        /// <summary>
        /// Settable here so the host can install the page, whereas Silverlight's HtmlPage.Document
        /// is read-only.
        /// </summary>
        public static HtmlDocument Document { get; set; }

        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public class HtmlWindow
    {
        public TextReader In { get; set; } = TextReader.Null;

        public TextWriter Out { get; set; } = TextWriter.Null;

        public void Alert(string message)
        {
            // Writes a line to Out instead of opening the browser's modal alert.
            this.Out.WriteLine("[alert] " + message);
        }

        public string Prompt(string message)
        {
            return this.Ask("[prompt] " + message);
        }

        public bool Confirm(string message)
        {
            return string.Equals(this.Ask("[confirm] " + message + " (OK/Cancel)"), "OK", StringComparison.OrdinalIgnoreCase);
        }

        internal string Ask(string question)
        {
            this.Out.WriteLine(question);
            return this.In.ReadLine();
        }
    }

    public class HtmlDocument
    {
        private readonly Dictionary<string, HtmlElement> elements;

        /// <summary>Host: the page's elements.</summary>
        public HtmlDocument(params HtmlElement[] elements)
        {
            this.elements = elements.ToDictionary(e => e.Id);
        }

        public HtmlElement GetElementById(string id)
        {
            return this.elements.TryGetValue(id, out HtmlElement element) ? element : null;
        }
    }

    public class ScriptObject
    {
        protected readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        /// <summary>
        /// Returns only what SetAttribute stored under the same name, since no live DOM stands
        /// behind the element.
        /// </summary>
        public object GetProperty(string name)
        {
            lock (this.Properties)
            {
                return this.Properties.TryGetValue(name, out object value) ? value : null;
            }
        }
    }

    public class HtmlElement : ScriptObject
    {
        public HtmlElement(string id)
        {
            this.Id = id;
        }

        public string Id { get; private set; }

        public void SetAttribute(string name, string value)
        {
            lock (this.Properties)
            {
                this.Properties[name] = value;
            }
        }
    }

    public static class HttpUtility
    {
        public static string HtmlEncode(string html)
        {
            return WebUtility.HtmlEncode(html);
        }

        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}
