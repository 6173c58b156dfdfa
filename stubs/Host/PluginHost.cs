// Stand-in for the web page and the Silverlight plug-in: the page holds the hidden field with the attached files'
// FileXml, and the plug-in creates App and starts it with the object tag's init params. Click and Show play the
// user's mouse and screen.
namespace UploadHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Browser;
    using System.Windows.Controls;
    using System.Windows.Shapes;
    using ALTAVEX.Silverlight.FileUpload;

    public class PluginHost
    {
        public PluginHost(int port, string fieldId, string fileXml, string initParams)
        {
            this.Field = new HtmlElement(fieldId);
            this.Field.SetAttribute("value", HttpUtility.HtmlEncode(fileXml));
            HtmlPage.Document = new HtmlDocument(this.Field);

            this.App = new App();
            this.App.Host.Source = new Uri("http://127.0.0.1:" + port + "/ClientBin/FileUpload.xap");
            this.App.RaiseStartup(initParams.Split(',').Select(p => p.Split('=', 2)).ToDictionary(p => p[0].Trim(), p => p[1].Trim()));
        }

        public HtmlElement Field { get; private set; }

        public App App { get; private set; }

        /// <summary>Clicks the nth element (from 1) named name in the page, list rows counted in order.</summary>
        public bool Click(string name, int n)
        {
            var page = this.App.RootVisual as FrameworkElement;
            var element = page?.Descendants().Where(e => e.Name == name).Skip(n - 1).FirstOrDefault();
            if (element is Button button)
                button.RaiseClick();
            else if (element is RadioButton radio)
                radio.IsChecked = true;
            else
                element?.RaiseMouseLeftButtonUp();
            return element != null;
        }

        /// <summary>What the page shows now, a line for each list row, and the hidden field's value, decoded.</summary>
        public string Show()
        {
            var page = this.App.RootVisual as FrameworkElement;
            var lines = page == null ? new List<string>() : Visible(page).ToList();
            lines.Add("field " + this.Field.Id + ": " + HttpUtility.HtmlDecode((string)this.Field.GetProperty("value")));
            return string.Join(Environment.NewLine, lines);
        }

        private static IEnumerable<string> Visible(FrameworkElement element)
        {
            if (element.Visibility == Visibility.Collapsed) return Enumerable.Empty<string>();
            if (element is TextBlock text) return new[] { text.Text }.Where(t => t != string.Empty);
            if (element is RadioButton radio) return new[] { radio.IsChecked == true ? "(*)" : "( )" };
            if (element is Rectangle bar) return new[] { element.Name + "=" + bar.Width.ToString("0") };
            if (element is Button || element is Image) return new[] { "[" + element.Name + "]" };
            if (element is ListBox list)
                return list.Items.OfType<FrameworkElement>().Select((row, i) => "row " + (i + 1) + ": " + string.Join("  ", Visible(row)));
            return element.LogicalChildren.SelectMany(Visible);
        }
    }
}
