// Stand-in for the Silverlight runtime: System.Windows.Application, its events and its XAML loading, over plain
// objects with no plug-in and no drawing. The Raise methods are for the host that plays the plug-in.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Controls;
    using System.Xml.Linq;

    public class Application
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public Application()
        {
            Current = this;
            this.Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;

        public event EventHandler Exit;

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Host: the plug-in starts the application with the object tag's init params.</summary>
        public void RaiseStartup(IDictionary<string, string> initParams)
        {
            Run(() => this.Startup?.Invoke(this, new StartupEventArgs { InitParams = initParams }));
        }

        /// <summary>Host: the page that holds the plug-in closes.</summary>
        public void RaiseExit()
        {
            this.Exit?.Invoke(this, EventArgs.Empty);
        }

        // Runs an event handler as the plug-in does: what it throws goes to the application's UnhandledException.
        internal static void Run(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex) when (Current?.UnhandledException != null)
            {
                Current.UnhandledException(Current, new ApplicationUnhandledExceptionEventArgs { ExceptionObject = ex });
            }
        }

        /// <summary>Reads "/assembly;component/file.xaml", embedded in that assembly, into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using (var stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]))
            {
                var names = component is FrameworkElement root ? root.Names : new Dictionary<string, object>();
                Fill(component, XElement.Load(stream), names);
            }
        }

        private static void Fill(object element, XElement xaml, Dictionary<string, object> names)
        {
            foreach (XAttribute attribute in xaml.Attributes())
            {
                if (attribute.Name == Xaml + "Name")
                {
                    ((FrameworkElement)element).Name = attribute.Value;
                    names[attribute.Value] = element;
                    continue;
                }

                // Width, Visibility, Text, GroupName; attributes that the stand-in has no property for are skipped.
                PropertyInfo property = attribute.Name.Namespace == XNamespace.None ? element.GetType().GetProperty(attribute.Name.LocalName) : null;
                if (property == null || !property.CanWrite) continue;
                Type type = property.PropertyType;
                if (type.IsEnum)
                    property.SetValue(element, Enum.Parse(type, attribute.Value));
                else if (type == typeof(string) || type == typeof(double))
                    property.SetValue(element, Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture));
            }

            // Property elements such as Grid.ColumnDefinitions are skipped.
            foreach (XElement child in xaml.Elements().Where(e => !e.Name.LocalName.Contains('.')))
            {
                var created = (UIElement)Activator.CreateInstance(typeof(Application).Assembly.GetTypes().First(
                    t => t.Name == child.Name.LocalName && typeof(UIElement).IsAssignableFrom(t)));
                Fill(created, child, names);
                if (element is Panel panel)
                    panel.Children.Add(created);
                else
                    ((UserControl)element).Content = created;
            }
        }
    }

    public class SilverlightHost
    {
        public Uri Source { get; set; }
    }

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
    }
}
