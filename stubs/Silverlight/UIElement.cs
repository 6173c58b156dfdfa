// Stand-in for the Silverlight runtime: the element base types of System.Windows and System.Windows.Input, over
// plain objects with no drawing. RaiseMouseLeftButtonUp, LogicalChildren and Descendants are for the host.
namespace System.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    public enum Visibility
    {
        Visible, Collapsed
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>Host: the user clicks the element with the left mouse button.</summary>
        public void RaiseMouseLeftButtonUp()
        {
            Application.Run(() => this.MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs()));
        }
    }

    public class FrameworkElement : UIElement
    {
        // The x:Names of the .xaml that LoadComponent read into this element.
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }

        public double Width { get; set; }

        /// <summary>Host: the elements directly inside this one, in the order that the page shows them.</summary>
        public virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        public object FindName(string name)
        {
            return this.Names.TryGetValue(name, out object element) ? element : null;
        }

        /// <summary>Host: every element inside this one, depth first.</summary>
        public IEnumerable<FrameworkElement> Descendants()
        {
            return this.LogicalChildren.SelectMany(child => new[] { child }.Concat(child.Descendants()));
        }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}
