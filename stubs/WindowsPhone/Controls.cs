// Stand-in for Silverlight's System.Windows.Controls on Windows Phone 7.1: only the members that
// PhotoWeather, its views and the emulator use.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control() { IsEnabled = true; }
        public bool IsEnabled { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase { }

    public class RadioButton : ButtonBase
    {
        public bool? IsChecked { get; set; }
        public string GroupName { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new List<UIElement>(); }
        public List<UIElement> Children { get; private set; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length) { element.Attached["Canvas.Left"] = length; }
        public static void SetTop(UIElement element, double length) { element.Attached["Canvas.Top"] = length; }
        public static double GetLeft(UIElement element) { return (double)(element.GetAttached("Canvas.Left") ?? 0.0); }
        public static double GetTop(UIElement element) { return (double)(element.GetAttached("Canvas.Top") ?? 0.0); }
    }

    public class ScrollViewer : ContentControl
    {
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
        /// <summary>
        /// Only kept at zero or more, and set at once; Silverlight also caps the offset at the
        /// scrollable extent and applies it on the next layout pass.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, offset); }
        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, offset); }
    }

    // without a Width or Height, the size of its picture
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        /// <summary>
        /// The bitmap's pixel size is given with no layout pass, whereas in Silverlight ActualWidth
        /// stays 0 until the element has been laid out.
        /// </summary>
        public override double ActualWidth { get { return double.IsNaN(Width) && Source != null ? ((BitmapSource)Source).PixelWidth : base.ActualWidth; } }
        public override double ActualHeight { get { return double.IsNaN(Height) && Source != null ? ((BitmapSource)Source).PixelHeight : base.ActualHeight; } }
    }

    // measured from its text
    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Text = ""; FontSize = 20; Foreground = new SolidColorBrush(Colors.White); }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public override double ActualWidth { get { return Fonts.Of(FontSize).MeasureText(Text); } }
        public override double ActualHeight { get { return Fonts.Of(FontSize).Spacing; } }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        string text = "";
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBoxItem : ContentControl { }

    public class ListBox : Control
    {
        IEnumerable itemsSource;
        int selectedIndex = -1;

        public ListBox() { ItemContainerGenerator = new ItemContainerGenerator(this); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public DataTemplate ItemTemplate { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; private set; }
        internal List<object> Items { get { return itemsSource == null ? new List<object>() : itemsSource.Cast<object>().ToList(); } }
        public object SelectedItem { get { return selectedIndex < 0 ? null : Items[selectedIndex]; } }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                SelectedIndex = -1;
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }
    }

    // one ListBoxItem an item, holding the ItemTemplate's elements with the item as their DataContext
    public class ItemContainerGenerator
    {
        readonly ListBox owner;
        readonly Dictionary<object, ListBoxItem> containers = new Dictionary<object, ListBoxItem>();

        internal ItemContainerGenerator(ListBox owner) { this.owner = owner; }

        public DependencyObject ContainerFromItem(object item)
        {
            if (item == null || !owner.Items.Contains(item))
                return null;
            ListBoxItem container;
            // A container is made on first request for any item in the source, whereas Silverlight
            // returns null for an item whose container has not been generated yet.
            if (!containers.TryGetValue(item, out container))
                containers[item] = container = new ListBoxItem { DataContext = item, Content = owner.ItemTemplate.Load(item) };
            return container;
        }
    }
}
