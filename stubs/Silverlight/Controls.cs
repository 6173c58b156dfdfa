// Stand-in for the Silverlight runtime: the controls of System.Windows.Controls and System.Windows.Shapes that
// src/ and its .xaml use, over plain objects with no drawing. RaiseClick is for the host.
namespace System.Windows.Controls
{
    using System.Collections.Generic;
    using System.Linq;

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new[] { this.Content }.OfType<FrameworkElement>(); }
        }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return this.Children.OfType<FrameworkElement>(); }
        }
    }

    public class Canvas : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class ListBox : FrameworkElement
    {
        public List<object> Items { get; } = new List<object>();

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return this.Items.OfType<FrameworkElement>(); }
        }
    }

    public class Button : FrameworkElement
    {
        public event RoutedEventHandler Click;

        /// <summary>Host: the user clicks the button.</summary>
        public void RaiseClick()
        {
            Application.Run(() => this.Click?.Invoke(this, new RoutedEventArgs()));
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
    }

    public class RadioButton : FrameworkElement
    {
        private bool? isChecked = false;

        public string GroupName { get; set; }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        /// <summary>A change raises Checked or Unchecked; checking one unchecks the others of its group in the page.</summary>
        public bool? IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                if (value == this.isChecked) return;
                this.isChecked = value;
                // A null value raises Unchecked here, whereas Silverlight raises Indeterminate
                // when IsChecked becomes null.
                if (value != true)
                {
                    this.Unchecked?.Invoke(this, new RoutedEventArgs());
                    return;
                }

                // Only buttons with a GroupName are grouped, searched among RootVisual's
                // descendants, whereas Silverlight also groups buttons without one that share a
                // parent.
                if (this.GroupName != null && Application.Current?.RootVisual is FrameworkElement page)
                {
                    foreach (var other in page.Descendants().OfType<RadioButton>().Where(r => r != this && r.GroupName == this.GroupName))
                        other.IsChecked = false;
                }

                this.Checked?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}
