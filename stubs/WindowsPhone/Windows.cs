// Stand-in for Silverlight's System.Windows on Windows Phone 7.1 (not the SDK): only the members that
// PhotoWeather, its views and the emulator use. One UI thread stands in for the phone's.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// The size is not checked here; Silverlight's Rect throws for a negative width or height.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    public class DependencyObject
    {
        // attached property values, by "Owner.Property"
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.UI; } }

        internal object GetAttached(string name)
        {
            object value;
            return Attached.TryGetValue(name, out value) ? value : null;
        }
    }

    public class UIElement : DependencyObject
    {
        public UIElement() { Opacity = 1; }
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public Media.Transform RenderTransform { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        // the names of a XAML view, kept by its root
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public FrameworkElement() { Width = double.NaN; Height = double.NaN; }
        public string Name { get; set; }
        public object DataContext { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Gives Width itself, or 0 when unset, without any layout pass; in Silverlight ActualWidth
        /// comes from the last layout.
        /// </summary>
        public virtual double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public virtual double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name)
        {
            object element;
            return Names.TryGetValue(name, out element) ? element : null;
        }

        /// <summary>
        /// Empty, because sizes here are computed when read, whereas Silverlight runs a layout
        /// pass.
        /// </summary>
        public void UpdateLayout() { }

        internal void OnLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs());
        }
    }

    public class RoutedEventArgs : EventArgs { }

    public class DataTemplate
    {
        // builds the template's elements with an item as their DataContext
        internal Func<object, FrameworkElement> Load;
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        public SilverlightHost() { Settings = new Settings(); }
        public Settings Settings { get; private set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new Dictionary<object, object>();
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public Dictionary<object, object> Resources { get; private set; }
        public List<object> ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // "/Assembly;component/View.xaml": builds the view embedded in that assembly onto the component
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var root = XDocument.Load(Assembly.Load(parts[0]).GetManifestResourceStream(parts[1])).Root;
            new XamlReader(component, null).Load(root, component);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            return new StreamResourceInfo(Current.GetType().Assembly.GetManifestResourceStream(uriResource.OriginalString.TrimStart('/')));
        }

        internal bool OnUnhandledException(Exception ex)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK }

    // shows its text and answers OK
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, null, MessageBoxButton.OK);
        }

        /// <summary>
        /// Always OK, so an OKCancel box never reports a cancel, as the user could on the phone.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Screen.Out.WriteLine("message: " + (caption == null ? "" : caption + ": ") + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Threading
{
    // the phone's one UI thread: BeginInvoke queues to it; an exception that escapes goes to
    // Application.UnhandledException and, unhandled, ends the app
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal int Pending;
        internal Exception Crash;

        Dispatcher()
        {
            new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                    Run(action);
            }) { IsBackground = true, Name = "UI" }.Start();
        }

        /// <summary>
        /// Returns nothing, whereas Silverlight's BeginInvoke returns a DispatcherOperation;
        /// Pending counts actions that are queued or still running.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Interlocked.Increment(ref Pending);
            queue.Add(a);
        }

        void Run(Action action)
        {
            try
            {
                // Once Crash is set, later actions are dropped but still counted down in finally,
                // so Pending still falls to 0.
                if (Crash == null)
                    action();
            }
            catch (Exception ex)
            {
                if (!Application.Current.OnUnhandledException(ex))
                    Crash = ex;
            }
            finally
            {
                Interlocked.Decrement(ref Pending);
            }
        }
    }
}
