// Stand-in for the phone: creates the app's App as a Windows Phone does, raises its lifetime events,
// navigates to the manifest's page and runs the user's gestures, each on the UI thread, printing what
// the phone shows. The emulator's console and the tests drive it with the same lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using SkiaSharp;

namespace Emulator
{
    public class Phone
    {
        static readonly HttpRequests http = new HttpRequests();
        readonly TextWriter output;
        bool ended;

        public Phone(TextWriter output, string proxy)
        {
            this.output = output;
            Microsoft.Phone.Screen.Out = output;
            WebRequest.DefaultWebProxy = proxy == null ? null : new WebProxy(proxy);
        }

        static PhoneApplicationFrame Frame { get { return PhoneApplicationFrame.Root; } }
        static PhoneApplicationPage Page { get { return (PhoneApplicationPage)Frame.Content; } }

        public void Start()
        {
            var app = Assembly.Load("PhotoWeather");
            Dispatcher.UI.Crash = null;
            OnUI(() =>
            {
                Activator.CreateInstance(XamlReader.ClassOf(app, "App.xaml"));
                Frame.Navigated += (sender, e) => output.WriteLine("navigated " + e.Uri);
                PhoneApplicationService.Current.OnLaunching();
                var manifest = XDocument.Load(app.GetManifestResourceStream("Properties/WMAppManifest.xml"));
                Frame.Navigate(new Uri("/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value, UriKind.Relative));
            });
        }

        // one gesture; false once the app has ended
        public bool Do(string line)
        {
            output.WriteLine("> " + line);
            var word = line.Split(' ');
            var rest = line.Substring(line.IndexOf(' ') + 1);
            switch (word[0])
            {
                case "photo": CameraCaptureTask.Photo = Path.GetFullPath(rest); break;
                case "tap": OnUI(() => Tap(rest)); break;
                case "type": OnUI(() => ((TextBox)Page.FindName(word[1])).Text = rest.Substring(word[1].Length + 1)); break;
                case "select": OnUI(() => ((ListBox)Page.FindName(word[1])).SelectedIndex = int.Parse(word[2])); break;
                case "hold": OnUI(() => Hold((ListBox)Page.FindName(word[1]), int.Parse(word[2]), string.Join(" ", word.Skip(3)))); break;
                case "pinch":
                    var element = (UIElement)Page.FindName(word[1]);
                    OnUI(() => GestureService.GetGestureListener(element).Pinch(element, new Point(double.Parse(word[2]), double.Parse(word[3])), double.Parse(word[4])));
                    break;
                case "back":
                    var leaves = false;
                    OnUI(() => leaves = Frame.BackKey());
                    if (leaves)
                        Close();
                    break;
                case "home": OnUI(() => PhoneApplicationService.Current.OnDeactivated()); break;
                case "resume": OnUI(() => PhoneApplicationService.Current.OnActivated()); break;
                case "screen": OnUI(Show); break;
                default: output.WriteLine("gestures: photo FILE, tap X, type NAME TEXT, select NAME INDEX, hold NAME INDEX ENTRY, pinch NAME X Y RATIO, back, home, resume, screen"); break;
            }
            return !ended;
        }

        // end of input: the app closes
        public void Close()
        {
            if (ended)
                return;
            ended = true;
            // In this stub, Close raises Closing even after a home gesture has deactivated the
            // app, as long as the app did not crash. A Windows Phone raises Closing only when the
            // user backs out of the app, and an app that is deactivated and then ended gets no
            // Closing event.
            if (Dispatcher.UI.Crash == null)
                OnUI(() => PhoneApplicationService.Current.OnClosing());
            output.WriteLine("app closed");
        }

        // runs on the UI thread and waits until the app is idle: nothing queued, no request out
        void OnUI(Action action)
        {
            Dispatcher.UI.BeginInvoke(action);
            var quiet = Stopwatch.StartNew();
            var all = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 150 && all.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(10);
                if (Dispatcher.UI.Pending > 0 || http.Open > 0)
                    quiet.Restart();
            }
            if (Dispatcher.UI.Crash != null && !ended)
            {
                ended = true;
                output.WriteLine("app ended: " + Dispatcher.UI.Crash);
            }
        }

        // a control by x:Name, else a button, radio button, hyperlink, app-bar button or menu item by its text
        void Tap(string text)
        {
            var button = Page.FindName(text) as ButtonBase ?? Visible(Page).OfType<ButtonBase>().FirstOrDefault(b => text.Equals(b.Content));
            var bar = Page.ApplicationBar ?? new ApplicationBar();
            var items = bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.IsMenuEnabled ? bar.MenuItems.Cast<ApplicationBarMenuItem>() : new ApplicationBarMenuItem[0]);
            var item = items.FirstOrDefault(i => i.Text == text);
            if (button != null && button.IsEnabled)
            {
                var radio = button as RadioButton;
                if (radio != null)
                    foreach (var other in Visible(Page).OfType<RadioButton>().Where(r => r.GroupName == radio.GroupName))
                        other.IsChecked = other == radio;
                button.OnClick();
            }
            else if (button == null && item != null && item.IsEnabled)
                item.OnClick();
            else
                output.WriteLine("nothing happens");
        }

        void Hold(ListBox list, int index, string entry)
        {
            var container = list.ItemContainerGenerator.ContainerFromItem(list.Items[index]);
            var menu = Visible(container).OfType<DependencyObject>().Select(ContextMenuService.GetContextMenu).First(m => m != null);
            menu.Items.First(i => entry.Equals(i.Header)).OnClick();
        }

        // the visible elements under one, a list's items aside
        static IEnumerable<object> Visible(object element)
        {
            var ui = element as UIElement;
            if (ui != null && ui.Visibility == Visibility.Collapsed)
                yield break;
            yield return element;
            IEnumerable<object> children = element is Panel ? ((Panel)element).Children
                : element is ContentControl && !(element is ButtonBase) ? new[] { ((ContentControl)element).Content }
                : new object[0];
            foreach (var child in children.Where(c => c != null))
                foreach (var e in Visible(child))
                    yield return e;
        }

        // the page's visible controls, the app bar and the progress indicator; shown images go to NAME.png
        void Show()
        {
            output.WriteLine("page " + Page.Uri);
            foreach (var element in Visible(Page))
            {
                var name = element is FrameworkElement ? ((FrameworkElement)element).Name : null;
                if (element is TextBlock)
                    output.WriteLine("  text " + name + ": " + ((TextBlock)element).Text);
                else if (element is TextBox)
                    output.WriteLine("  textbox " + name + ": " + ((TextBox)element).Text);
                else if (element is RadioButton)
                    output.WriteLine("  radio " + ((RadioButton)element).Content + (((RadioButton)element).IsChecked == true ? " (checked)" : ""));
                else if (element is ButtonBase)
                    output.WriteLine("  button " + ((ButtonBase)element).Content + (((ButtonBase)element).IsEnabled ? "" : " (off)"));
                else if (element is Canvas && name != null)
                    output.WriteLine("  canvas " + name + ": " + ((Canvas)element).ActualWidth + "x" + ((Canvas)element).ActualHeight);
                else if (element is Image && ((Image)element).Source != null)
                {
                    var source = (BitmapSource)((Image)element).Source;
                    using (var bitmap = source.ToSkia())
                    using (var file = File.Create(name + ".png"))
                        bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
                    output.WriteLine("  image " + name + ": " + source.PixelWidth + "x" + source.PixelHeight + " in " + name + ".png");
                }
                else if (element is ListBox)
                {
                    var list = (ListBox)element;
                    output.WriteLine("  list " + name + ":");
                    for (var i = 0; i < list.Items.Count; i++)
                        output.WriteLine("    " + i + ": " + string.Join(", ", Visible(list.ItemContainerGenerator.ContainerFromItem(list.Items[i])).OfType<TextBlock>().Select(t => t.Text)));
                }
            }
            var bar = Page.ApplicationBar;
            if (bar != null)
            {
                output.WriteLine("  app bar: " + string.Join(", ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text + (b.IsEnabled ? "" : " (off)"))));
                if (bar.MenuItems.Count > 0)
                    output.WriteLine("  menu: " + string.Join(", ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text + (m.IsEnabled && bar.IsMenuEnabled ? "" : " (off)"))));
            }
            var progress = SystemTray.ProgressIndicator;
            if (progress != null && progress.IsVisible)
                output.WriteLine("  progress: " + progress.Text);
        }

        // counts the app's web requests that are out
        class HttpRequests : EventListener
        {
            internal int Open;

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "System.Net.Http")
                    EnableEvents(eventSource, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                if (eventData.EventName == "RequestStart")
                    Interlocked.Increment(ref Open);
                else if (eventData.EventName == "RequestStop")
                    Interlocked.Decrement(ref Open);
            }
        }
    }
}
