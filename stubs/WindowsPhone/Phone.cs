// Stand-in for the Windows Phone 7.1 SDK's Microsoft.Phone (pages, frame, shell, tasks, marketplace),
// the phone toolkit's gestures and context menu, Silverlight's navigation and XNA's MediaLibrary:
// only the members that PhotoWeather, its views and the emulator use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone
{
    // where the phone shows what it shows: set by the emulator
    internal static class Screen
    {
        internal static TextWriter Out = Console.Out;
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        /// <summary>
        /// Navigates at once, so the new page's OnNavigatedTo has already run when this returns;
        /// Silverlight navigation completes asynchronously.
        /// </summary>
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        internal Uri Uri;
        public NavigationService NavigationService { get; internal set; }
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    // navigates by XAML path (the page class is the view's x:Class) and keeps the back stack
    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Root;
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame() { Root = this; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                var type = XamlReader.ClassOf(Application.Current.GetType().Assembly, source.OriginalString.TrimStart('/'));
                page = (PhoneApplicationPage)Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                var args = new NavigationFailedEventArgs(ex);
                if (NavigationFailed != null) NavigationFailed(this, args);
                if (!args.Handled)
                    throw;
                return false;
            }
            page.Uri = source;
            page.NavigationService = new NavigationService(this);
            if (Content != null)
                backStack.Push((PhoneApplicationPage)Content);
            Show(page);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop());
        }

        /// <summary>
        /// The page being left gets no OnNavigatedFrom call here, unlike on the phone.
        /// </summary>
        void Show(PhoneApplicationPage page)
        {
            Content = page;
            var args = new NavigationEventArgs(page.Uri);
            if (Navigated != null) Navigated(this, args);
            page.OnNavigatedTo(args);
            page.OnLoaded();
        }

        // the hardware back key: true when it leaves the app
        internal bool BackKey()
        {
            var args = new CancelEventArgs();
            ((PhoneApplicationPage)Content).OnBackKeyPress(args);
            if (args.Cancel)
                return false;
            if (backStack.Count == 0)
                return true;
            GoBack();
            return false;
        }
    }

    public class GestureEventArgs : EventArgs
    {
        internal Point Position;
        public bool Handled { get; set; }
        /// <summary>
        /// relativeTo is ignored and the point given to Pinch comes back unchanged, whereas the
        /// toolkit gives the position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs { }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }

    public class GestureListener
    {
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<PinchGestureEventArgs> PinchCompleted;

        // two fingers put down around a point of the element, then spread to a distance ratio
        internal void Pinch(UIElement element, Point point, double ratio)
        {
            // Raises only one delta; a real pinch raises PinchDelta over and over as the fingers
            // move.
            if (PinchStarted != null) PinchStarted(element, new PinchStartedGestureEventArgs { Position = point });
            if (PinchDelta != null) PinchDelta(element, new PinchGestureEventArgs { Position = point, DistanceRatio = ratio });
            if (PinchCompleted != null) PinchCompleted(element, new PinchGestureEventArgs { Position = point, DistanceRatio = ratio });
        }
    }

    public static class GestureService
    {
        public static void SetGestureListener(DependencyObject obj, GestureListener value) { obj.Attached["GestureService.GestureListener"] = value; }
        public static GestureListener GetGestureListener(DependencyObject obj) { return (GestureListener)obj.GetAttached("GestureService.GestureListener"); }
    }

    public class MenuItem : FrameworkElement
    {
        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Click;

        internal void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class ContextMenu : FrameworkElement
    {
        public ContextMenu() { Items = new List<MenuItem>(); }
        public List<MenuItem> Items { get; private set; }
    }

    public static class ContextMenuService
    {
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.Attached["ContextMenuService.ContextMenu"] = value; }
        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetAttached("ContextMenuService.ContextMenu"); }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    // the lifetime events are raised by the emulator
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            State = new Dictionary<string, object>();
        }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        internal void OnActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        internal void OnDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        internal void OnClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }

    public class ProgressIndicator
    {
        bool isVisible;
        public string Text { get; set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (value)
                    Screen.Out.WriteLine("progress: " + Text);
                isVisible = value;
            }
        }
    }

    public static class SystemTray
    {
        // the one of the page that is shown
        public static ProgressIndicator ProgressIndicator { get { return GetProgressIndicator((DependencyObject)PhoneApplicationFrame.Root.Content); } }
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator value) { element.Attached["SystemTray.ProgressIndicator"] = value; }
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) { return (ProgressIndicator)element.GetAttached("SystemTray.ProgressIndicator"); }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem { }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public bool IsEnabled { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;

        internal void OnClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton { }

    public class ApplicationBar
    {
        public ApplicationBar()
        {
            IsMenuEnabled = true;
            Buttons = new ArrayList();
            MenuItems = new ArrayList();
        }

        public bool IsMenuEnabled { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; set; }
    }

    // completes with the photo the emulator was given, Cancel when none
    public class CameraCaptureTask
    {
        internal static string Photo;
        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// The app is neither left nor deactivated here, and Completed arrives through the UI
        /// queue; on the phone, showing the camera leaves the app, which may be deactivated before
        /// Completed is raised.
        /// </summary>
        public void Show()
        {
            Screen.Out.WriteLine("camera: " + (Photo ?? "no photo"));
            var result = Photo == null ? new PhotoResult { TaskResult = TaskResult.Cancel }
                : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(Photo)) };
            Dispatcher.UI.BeginInvoke(() => { if (Completed != null) Completed(this, result); });
        }
    }

    public enum MarketplaceContentType { Applications }

    // the marketplace tasks say what they would open
    public class MarketplaceDetailTask
    {
        public void Show() { Screen.Out.WriteLine("marketplace: details of this app"); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Screen.Out.WriteLine("marketplace: rate and review this app"); }
    }

    public class MarketplaceSearchTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string SearchTerms { get; set; }
        public void Show() { Screen.Out.WriteLine("marketplace: search " + ContentType + " for " + SearchTerms); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // no store here: always the trial, unpaid
    public class LicenseInformation
    {
        public bool IsTrial() { return true; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    // the picture library: a SavedPictures folder
    public class MediaLibrary
    {
        /// <summary>
        /// Returns nothing, whereas XNA's SavePicture returns the saved Picture; a file of the same
        /// name in SavedPictures is overwritten.
        /// </summary>
        public void SavePicture(string name, byte[] imageBuffer)
        {
            Directory.CreateDirectory("SavedPictures");
            File.WriteAllBytes(Path.Combine("SavedPictures", name), imageBuffer);
            Microsoft.Phone.Screen.Out.WriteLine("picture library: SavedPictures/" + name);
        }
    }
}
