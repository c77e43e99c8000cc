/*
 * Lets the user take a photo, keeps it in isolated storage, stamps the current weather for a
 * chosen saved location onto it, and shows the result in a pinch-zoomable view. Two stored files
 * carry the state: Global.ImageOriginalName holds the unmodified photo and Global.ImageName holds
 * the picture on screen. Capturing and rotating rewrite both files, while the weather overlay
 * reads only the original and writes only the displayed copy. Weather is fetched asynchronously,
 * parsed on the response thread and marshalled back through the Dispatcher, and every path ends in
 * LoadLocalImage, which redraws the picture and sets which app-bar buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using PhotoWeather.Classes;

namespace PhotoWeather
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Scale transform created for the pinch in progress; each pinch appends a new one to
        /// zoomScaleGroup, so the group holds the product of all pinches.
        /// </summary>
        private ScaleTransform lastScaleTransform;
        /// <summary>
        /// Pinch point in zoomTransform coordinates, including the scroll offset, used to re-scroll
        /// once the pinch ends.
        /// </summary>
        private Point origin;
        /// <summary>
        /// Screen position of the pinch point, which PinchCompleted uses to keep that point under
        /// the finger after scaling.
        /// </summary>
        private double originXScreenOffset;
        private double originYScreenOffset;
        /// <summary>
        /// Product of the scales of all completed pinches, starting at 1; PinchDelta clamps
        /// relative to it.
        /// </summary>
        public double accumulatedScale = 1;
        public ProgressIndicator progressBar { get; set; }
        /// <summary>
        /// One capture task is kept for the page's lifetime so its Completed handler, attached once
        /// in the constructor, receives the photo.
        /// </summary>
        private CameraCaptureTask cameraCaptureTask = new CameraCaptureTask();

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Subscribed once here rather than per tap, so each capture raises cp_Completed a
            // single time.
            cameraCaptureTask.Completed += cp_Completed;
        }

        private void menuSettings_Click(object sender, EventArgs e)
        {
            // Navigation is queued on the Dispatcher instead of run inside the app-bar click.
            Dispatcher.BeginInvoke(() => NavigationService.Navigate(new Uri("/MyLocations.xaml", UriKind.Relative)));
        }

        void addImage_Click(object sender, EventArgs e)
        {
            // The result arrives later in cp_Completed, not from this call.
            cameraCaptureTask.Show();
        }

        void cp_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Only a successful capture is saved; a cancelled capture with no error does
                // nothing.
                SaveImage(e.ChosenPhoto);
            }
            else if (e.Error != null)
                MessageBox.Show("Can not execute camera. If your phone is connected to computer, please disconnect it before trying to select image.");
        }

        /// <summary>
        /// Copies the captured stream into the original file, then duplicates it as the displayed
        /// file so both start identical.
        /// </summary>
        private void SaveImage(Stream stream)
        {
            try
            {
                using (IsolatedStorageFile rootForApp = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates any earlier original, so a new capture replaces
                    // the old photo and any overlay.
                    using (IsolatedStorageFileStream targetStream = rootForApp.OpenFile(Global.ImageOriginalName, FileMode.Create))
                    {
                        // Reads in 64 KB chunks until Read returns 0, which marks the end of the
                        // stream.
                        var readBuffer = new byte[65536];
                        while (true)
                        {
                            var bytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                            if (bytesRead == 0)
                                break;
                            targetStream.Write(readBuffer, 0, bytesRead);
                        }
                    }
                    // Overwrite is true, so an existing displayed image with weather drawn on it
                    // is replaced by the plain photo.
                    rootForApp.CopyFile(Global.ImageOriginalName, Global.ImageName, true);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            // Runs even after a failure, so the view and buttons match whatever is left in
            // storage.
            LoadLocalImage();
        }

        /// <summary>
        /// Shows the displayed file when it exists and enables buttons 1 to 3; otherwise, or if
        /// loading throws, those buttons are disabled, and a failed load also deletes both stored
        /// files.
        /// </summary>
        private void LoadLocalImage()
        {
            try
            {
                using (IsolatedStorageFile rootFolder = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // With no saved picture the page stays empty and the buttons that need an
                    // image are disabled.
                    if (rootFolder.FileExists(Global.ImageName))
                    {
                        using (IsolatedStorageFileStream fileStream = rootFolder.OpenFile(Global.ImageName, FileMode.Open))
                        {
                            BitmapImage bitMap = new BitmapImage();
                            bitMap.CreateOptions = BitmapCreateOptions.None;
                            bitMap.SetSource(fileStream);
                            // Height scales by the same ratio as width, keeping the aspect ratio;
                            // for example a 1600 by 1200 photo gives 480/1600 = 0.3 and a height
                            // of 360.
                            var ratio = 480.0 / bitMap.PixelWidth;
                            zoomTopImage.Source = bitMap;
                            // Width is taken from the element's current laid-out width, while
                            // height comes from the ratio above.
                            zoomTopImage.Width = zoomTopImage.ActualWidth;
                            zoomCanvasOut.Width = zoomTopImage.Width;
                            zoomTopImage.Height = (bitMap.PixelHeight * ratio);
                            zoomCanvasOut.Height = (bitMap.PixelHeight * ratio);
                        }
                        (ApplicationBar.Buttons[1] as IApplicationBarIconButton).IsEnabled = true;
                        (ApplicationBar.Buttons[2] as IApplicationBarIconButton).IsEnabled = true;
                        (ApplicationBar.Buttons[3] as IApplicationBarIconButton).IsEnabled = true;
                    }
                    else
                    {
                        (ApplicationBar.Buttons[1] as IApplicationBarIconButton).IsEnabled = false;
                        (ApplicationBar.Buttons[2] as IApplicationBarIconButton).IsEnabled = false;
                        (ApplicationBar.Buttons[3] as IApplicationBarIconButton).IsEnabled = false;
                    }
                }
            }
            catch
            {
                // Any load error is treated as an unreadable image, so both files are removed and
                // the user must capture again.
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (userStore.FileExists(Global.ImageOriginalName))
                    {
                        try
                        {
                            userStore.DeleteFile(Global.ImageOriginalName);
                        }
                        catch { }
                    }
                    if (userStore.FileExists(Global.ImageName))
                    {
                        try
                        {
                            userStore.DeleteFile(Global.ImageName);
                        }
                        catch { }
                    }
                }
                (ApplicationBar.Buttons[1] as IApplicationBarIconButton).IsEnabled = false;
                (ApplicationBar.Buttons[2] as IApplicationBarIconButton).IsEnabled = false;
                (ApplicationBar.Buttons[3] as IApplicationBarIconButton).IsEnabled = false;
            }
        }

        /// <summary>
        /// Posted to the Dispatcher so it can be called from the web response thread.
        /// </summary>
        private void ShowProgress(string text)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    progressBar.Text = text;
                    progressBar.IsVisible = true;
                });
        }
        /// <summary>
        /// Also posted to the Dispatcher, so callers on any thread may use it.
        /// </summary>
        private void HideProgress()
        {
            Dispatcher.BeginInvoke(() =>
            {
                progressBar.IsVisible = false;
            });
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The progress indicator is read from the system tray each time the page is shown.
            progressBar = SystemTray.ProgressIndicator;
            // Loaded only when nothing is shown yet, so returning from another page keeps the
            // current image and zoom.
            if (this.zoomTopImage.Source == null)
            {
                LoadLocalImage();
            }
            // The second menu item is enabled only in trial mode.
            if (!Global.IsTrial)
            {
                (ApplicationBar.MenuItems[1] as IApplicationBarMenuItem).IsEnabled = false;
            }
            else
            {
                (ApplicationBar.MenuItems[1] as IApplicationBarMenuItem).IsEnabled = true;
            }
            base.OnNavigatedTo(e);
        }

        private void addWeater_Click(object sender, EventArgs e)
        {
            // Ignores a second tap while the city list is already open.
            if (_isInSelectDialog)
                return;
            // Without saved locations there is nothing to select, so the dialog is not opened.
            if (Global.MyLocationsList.Count == 0)
            {
                MessageBox.Show("There is no data in My Locations list. Please add at least one city via Settings page.");
                return;
            }
            ShowSelectDialog();
        }

        /// <summary>
        /// The app bar is disabled first so no other command can run while the modal list is
        /// visible.
        /// </summary>
        private void ShowSelectDialog()
        {
            DisableMenu();
            lbSelectCity.ItemsSource = Global.MyLocationsList;
            this.shadowGrid.Visibility = Visibility.Visible;
            this.selectCity.Visibility = Visibility.Visible;
            _isInSelectDialog = true;
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (_isInSelectDialog)
            {
                // Cancelling the navigation makes Back close the dialog instead of leaving the
                // page.
                e.Cancel = true;
                CloseSelectCityDialog();
            }
            base.OnBackKeyPress(e);
        }

        private void CloseSelectCityDialog()
        {
            EnableMenu();
            this.shadowGrid.Visibility = Visibility.Collapsed;
            this.selectCity.Visibility = Visibility.Collapsed;
            _isInSelectDialog = false;
            // Clearing ItemsSource drops the selection, so reopening the list starts with nothing
            // selected and SelectionChanged fires again on the next pick.
            lbSelectCity.ItemsSource = null;
        }

        /// <summary>
        /// True while the city list is shown; checked by the add-weather click and the Back key.
        /// </summary>
        private bool _isInSelectDialog = false;
        /// <summary>
        /// Disables the whole menu and every icon button while the city dialog is open.
        /// </summary>
        private void DisableMenu()
        {
            this.ApplicationBar.IsMenuEnabled = false;
            foreach (IApplicationBarIconButton button in this.ApplicationBar.Buttons)
                button.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables everything, then enables buttons 1 and 2 only if an image is being shown.
        /// </summary>
        private void EnableMenu()
        {
            this.ApplicationBar.IsMenuEnabled = true;
            foreach (IApplicationBarIconButton button in this.ApplicationBar.Buttons)
                button.IsEnabled = true;
            (ApplicationBar.Buttons[1] as IApplicationBarMenuItem).IsEnabled = (this.zoomTopImage.Source != null);
            (ApplicationBar.Buttons[2] as IApplicationBarMenuItem).IsEnabled = (this.zoomTopImage.Source != null);
        }

        /// <summary>
        /// Starts a pinch by adding a fresh scale transform centred on the pinched image point and
        /// recording where that point sits on screen.
        /// </summary>
        void GestureListener_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            Image frameworkElementSender = sender as Image;
            e.Handled = true;
            //we get the point that was pinched in the zoomScaleGroup's coordinate space
            //in reality this will be the point on the image itself that the user pinched
            //we ignore the current canvas/screen position
            Point zoomScaleGroupPoint = zoomScaleGroup.Transform(e.GetPosition(frameworkElementSender));

            //create a scale transform with the pinch point as its center
            lastScaleTransform = new ScaleTransform();
            lastScaleTransform.CenterX = zoomScaleGroupPoint.X;
            lastScaleTransform.CenterY = zoomScaleGroupPoint.Y;

            //add the scale transform to the zoom scale group
            zoomScaleGroup.Children.Add(lastScaleTransform);

            //we get the point that was pinched in the zoomTransform's coordinate space
            //here we DO include the current zoomScrollViewer scroll position so we cannot reuse
            //the zoomScaleGroupPoint. For example, suppose we had previously scrolled the canvas horizontally 100 units
            //and the user pinches the top left corner of the image, which appears at 0,0 on the screen. zoomScaleGroupPoint
            //will report 0,0 because that is where the point appears within the image. However, since we have scrolled, the actual
            //point in the zoomTransform is not the same. The pinch might really be at 100,0 because the user is pinching the image
            //that is 100 units over from the left. We need that 100,0 value for calculating the zoom origin.
            origin = zoomTransform.Transform(e.GetPosition(frameworkElementSender));

            //get the relative screen position of the zoom origin
            originXScreenOffset = origin.X - zoomScrollViewer.HorizontalOffset;
            originYScreenOffset = origin.Y - zoomScrollViewer.VerticalOffset;
        }
        /// <summary>
        /// Updates the current pinch's scale live, clamping so the total zoom stays within bounds.
        /// </summary>
        void GestureListener_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            var ratio = e.DistanceRatio;
            // small and max are the per-pinch scales that bring the total back to exactly 1 or 3;
            // with accumulatedScale 2 they are 0.5 and 1.5.
            var small = 1 / accumulatedScale;
            var max = 3 / accumulatedScale;
            Image frameworkElementSender = sender as Image;
            e.Handled = true;

            // The raw pinch ratio is applied first and overridden below only if the total falls
            // outside the limits.
            lastScaleTransform.ScaleX = ratio;
            lastScaleTransform.ScaleY = ratio;
            var scale = accumulatedScale * e.DistanceRatio;
            // Totals under 1.1 snap back to 1; with accumulatedScale 2 and ratio 0.5, the total
            // 1.0 sets the scale to 0.5.
            if (scale < 1.1)
            {
                lastScaleTransform.ScaleY = small;
                lastScaleTransform.ScaleX = small;
            }
            // Totals over 4 are held at 3; with accumulatedScale 2 and ratio 2.5, the total 5 sets
            // the scale to 1.5, a total of 3.
            if (scale > 4)
            {
                lastScaleTransform.ScaleY = max;
                lastScaleTransform.ScaleX = max;
            }
        }
        /// <summary>
        /// Makes the pinch's scale permanent, cancels the offset that scaling about a centre
        /// introduced, resizes the scroll canvas to the scaled image and scrolls so the pinch point
        /// stays put.
        /// </summary>
        void GestureListener_PinchCompleted(object sender, PinchGestureEventArgs e)
        {
            e.Handled = true;
            //accumulate the scale factor
            accumulatedScale *= lastScaleTransform.ScaleX;
            //get coords of top left corner before scale
            Point leftScreenPointBefore = zoomScaleGroup.Transform(new Point(0, 0));
            //move the images so the position does not 'jump' when scaling
            zoomTranslate.X = -leftScreenPointBefore.X;
            // Translating by the negated corner moves the scaled image's top-left back to 0,0 so
            // the scroll viewer measures it from the origin.
            zoomTranslate.Y = -leftScreenPointBefore.Y;

            //get the size of the image now that all scaling and translation has been applied
            Rect r = new Rect(0, 0, zoomTopImage.ActualWidth, zoomTopImage.ActualHeight);

            //get the transformed width and height of the image
            r = zoomScaleGroup.TransformBounds(r);
            //set the new width and height of the 'out' canvas to the transformed image size
            zoomCanvasOut.Width = r.Width;
            // The outer canvas takes the scaled size so the scroll viewer can scroll across the
            // whole zoomed image.
            zoomCanvasOut.Height = r.Height;
            //ensure the layout for the zoom scroll viewer is updated
            zoomScrollViewer.UpdateLayout();
            //set the scroll position by subtracting the "screen coords" of the original pinch point from the the content coords
            //we want the new image position (origin.X*lastScaleTransform.ScaleX) to align to the same screen point as the original image (originXScreenOffset);
            zoomScrollViewer.ScrollToHorizontalOffset((origin.X * lastScaleTransform.ScaleX) - originXScreenOffset);
            // Example: origin.X 300 on screen at 100, scaled by 2, scrolls to 600 - 100 = 500, so
            // the point stays 100 from the left edge.
            zoomScrollViewer.ScrollToVerticalOffset((origin.Y * lastScaleTransform.ScaleX) - originYScreenOffset);
        }
        /// <summary>
        /// Copies the displayed image, with any weather overlay, into the phone's media library
        /// under the stored file's name.
        /// </summary>
        private void menuSave_Click(object sender, EventArgs e)
        {
            MediaLibrary library = new MediaLibrary();
            try
            {
                using (IsolatedStorageFile rootFolder = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream fileStream = rootFolder.OpenFile(Global.ImageName, FileMode.Open))
                    {
                        using (MemoryStream mStream = new MemoryStream())
                        {
                            CopyStream(fileStream, mStream);
                            // The whole MemoryStream buffer is passed to SavePicture.
                            library.SavePicture(Global.ImageName, mStream.GetBuffer());
                        }
                    }
                }
                MessageBox.Show("Saved.");
            }
            catch
            {
                MessageBox.Show("Unable to save image to media library");
            }
        }
        /// <summary>
        /// Copies a storage stream from its current position to the end, then restores that
        /// position so the caller can read it again.
        /// </summary>
        private static void CopyStream(IsolatedStorageFileStream input, Stream output)
        {
            var bytes = new byte[0x8000];
            long position = input.Position;

            int n;
            do
            {
                n = input.Read(bytes, 0, bytes.Length);
                if (n > 0)
                {
                    output.Write(bytes, 0, n);
                }
            } while (n > 0);
            // Resetting Position leaves the source where it was before the copy.
            input.Position = position;
        }
        /// <summary>
        /// Same copy in the other direction, used to write a rotated buffer back to storage.
        /// </summary>
        private static void CopyStream(Stream input, IsolatedStorageFileStream output)
        {
            var bytes = new byte[0x8000];
            long position = input.Position;

            int n;
            do
            {
                n = input.Read(bytes, 0, bytes.Length);
                if (n > 0)
                {
                    output.Write(bytes, 0, n);
                }
            } while (n > 0);
            input.Position = position;
        }


        /// <summary>
        /// The OK button uses the current list selection and does nothing if none is made.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (lbSelectCity.SelectedIndex == -1)
                return;
            var myLocItem = lbSelectCity.SelectedItem as MyLocationItem;
            CitySelected(myLocItem);
        }

        /// <summary>
        /// Closes the dialog, then either reuses weather read in the last ten minutes or requests a
        /// fresh report asynchronously.
        /// </summary>
        private void CitySelected(MyLocationItem item)
        {
            CloseSelectCityDialog();

            // Example: weather taken 6 minutes ago is reused without a request; at 12 minutes a
            // new one is made.
            if ((DateTime.Now - item.TakenAt).TotalMinutes < 10.0)
            {
                Dispatcher.BeginInvoke(() => this.ApplyWeatherToImage(item));
                return;
            }

            // UnitType 0 asks for Fahrenheit, any other value for Celsius; ApplyWeatherToImage
            // uses the same test for its F or C suffix.
            var unit = item.UnitType == 0 ? "f" : "c";
            var weatherUri = "http://weather.yahooapis.com/forecastrss?w=" + item.LocationID + "&u=" + unit;
            // The request is kept in a field as well as in the args passed to the callback.
            _request = (HttpWebRequest)HttpWebRequest.Create(weatherUri);

            var args = new GetWeatherArgs();
            args.Request = _request;
            args.LocationItem = item;

            ShowProgress("Loading weather...");

            // getWeather runs on a background thread when the response arrives, so it may touch
            // the UI only through the Dispatcher.
            _request.BeginGetResponse(getWeather, args);
        }

        /// <summary>
        /// Most recent weather request started by CitySelected.
        /// </summary>
        private System.Net.HttpWebRequest _request = null;
        /// <summary>
        /// Completes the weather request, copies condition, code, temperature and publish date from
        /// the RSS into the location item, then saves the data and stamps the image on the UI
        /// thread.
        /// </summary>
        private void getWeather(IAsyncResult ar)
        {
            GetWeatherArgs args = ar.AsyncState as GetWeatherArgs;
            HttpWebRequest request = args.Request;
            HttpWebResponse response = null;
            try
            {
                // EndGetResponse throws on network or HTTP errors, which the catch below reports
                // as a message.
                response = (HttpWebResponse)request.EndGetResponse(ar);

                Stream resultStream = response.GetResponseStream();

                if (resultStream != null)
                {
                    using (var streamReader = new StreamReader(resultStream))
                    {
                        var data = streamReader.ReadToEnd();
                        var xDoc = XDocument.Parse(data);
                        // The condition element is in the feed's yweather namespace, read from the
                        // root's declared prefix, so it needs that namespace to be found.
                        var yweather = xDoc.Root.GetNamespaceOfPrefix("yweather");
                        var xCondition = xDoc.Root
                                .Element("channel")
                                .Element("item")
                                .Element(yweather + "condition");

                        var xPublishDate = xDoc.Root
                                .Element("channel")
                                .Element("item")
                                .Element("pubDate");

                        args.LocationItem.Condition = xCondition.Attribute("text").Value;
                        args.LocationItem.WeatherCode = xCondition.Attribute("code").Value;
                        args.LocationItem.Temperature = int.Parse(xCondition.Attribute("temp").Value);

                        var dt = DateTime.Now;
                        args.LocationItem.TakenAt = DateTime.Now;
                        // Drops the first five and last four characters; for an RFC 822 pubDate
                        // this removes the weekday prefix and a space plus a three-letter zone,
                        // leaving text DateTime.TryParse can read.
                        var strDate = xPublishDate.Value.Remove(0, 5);
                        strDate = strDate.Remove(strDate.Length - 4, 4);
                        // If parsing fails, WeatherDate keeps its earlier value, while TakenAt is
                        // already updated.
                        if (DateTime.TryParse(strDate, out dt))
                            args.LocationItem.WeatherDate = dt;

                        // Saving and drawing run on the UI thread, and ApplyWeatherToImage creates
                        // UI elements.
                        Dispatcher.BeginInvoke(() =>
                            {
                                Global.SaveData();
                                ApplyWeatherToImage(args.LocationItem);
                            });
                    }
                }
                else
                {
                    // The finally block still runs after this return, so the progress indicator is
                    // hidden.
                    Dispatcher.BeginInvoke(() => MessageBox.Show("Unable to retrieve weather condition at this time.ease try again later"));
                    return;
                }
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(() => MessageBox.Show(ex.Message));
            }
            finally
            {
                // Runs on every path, success, empty response or exception, so the indicator never
                // stays visible.
                HideProgress();
            }
        }
        /// <summary>
        /// Draws text twice for a drop shadow and returns through newX and newY the right and
        /// bottom edges of the top copy, used to place the next piece of text.
        /// </summary>
        private void AddText(Canvas canvas, string text, double x, double y, int fontSize, Brush foreBrush, out double newX, out double newY)
        {
            // Black copy at 80% opacity, offset 3 pixels down and right, forms the shadow.
            TextBlock point = new TextBlock();
            point.Text = text;
            point.Foreground = new SolidColorBrush(Colors.Black);
            point.FontSize = fontSize;
            point.Opacity = 0.8;
            canvas.Children.Add(point);
            Canvas.SetLeft(point, x + 3);
            Canvas.SetTop(point, y + 3);

            point = new TextBlock();
            point.Text = text;
            point.Foreground = new SolidColorBrush(Colors.White);
            point.FontSize = fontSize;
            canvas.Children.Add(point);
            Canvas.SetLeft(point, x);
            Canvas.SetTop(point, y);

            // The measured size of the white copy lets callers chain text to the right of or below
            // this block.
            newX = x + (point.ActualWidth);
            newY = y + (point.ActualHeight);
        }
        /// <summary>
        /// Renders the weather overlay onto the original photo and saves it as the displayed image,
        /// so repeated overlays replace each other instead of stacking.
        /// </summary>
        private void ApplyWeatherToImage(MyLocationItem myLocationItem)
        {
            BitmapImage bitMap = new BitmapImage();
            bitMap.CreateOptions = BitmapCreateOptions.None;
            using (IsolatedStorageFile rootFolder = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Reads the original, not the displayed file, so an earlier overlay is never drawn
                // over.
                using (IsolatedStorageFileStream fileStream = rootFolder.OpenFile(Global.ImageOriginalName, FileMode.Open))
                {
                    bitMap.SetSource(fileStream);
                }
            }

            // The bitmap is sized from the photo's pixel dimensions, so the overlay is drawn at
            // full resolution rather than screen size.
            WriteableBitmap wBitmap = new WriteableBitmap(bitMap);

            ScaleTransform ts = new ScaleTransform();
            ts.ScaleX = 1.0;
            ts.ScaleY = 1.0;
            // An off-screen canvas the size of the photo holds the icon and text elements, which
            // are later rendered into the bitmap.
            Canvas picCanvas = new Canvas();
            picCanvas.Width = wBitmap.PixelWidth;
            picCanvas.Height = wBitmap.PixelHeight;
            double inX = 0;
            double inY = 0;
            Image img = new Image();
            // Packaged icon at the top-left, to the left of the temperature text that starts at x
            // 53.
            img.Source = ReadLocalImage("Images/yahoo_icon.png");
            picCanvas.Children.Add(img);
            Canvas.SetLeft(img, 5);
            Canvas.SetTop(img, 22);
            // The unit letter follows the same UnitType rule as the request, 0 for F and otherwise
            // C.
            var temp = myLocationItem.Temperature.ToString() + (myLocationItem.UnitType == 0 ? "F" : "C");
            // Large temperature text; its right edge is kept in oldInX so the second line can
            // align with the first.
            AddText(picCanvas, temp, 53, 15, 50, new SolidColorBrush(Colors.Black), out inX, out inY);
            double oldInX = inX;
            // Location line sits 10 pixels right of the temperature near the top.
            AddText(picCanvas, myLocationItem.LocationName + ", " + myLocationItem.LocationCountry + ", " + myLocationItem.LocationAdmin1, inX + 10, 10, 30, new SolidColorBrush(Colors.Black), out inX, out inY);
            // Condition and date go below the location line at the same x, using inY from the
            // previous call.
            AddText(picCanvas, myLocationItem.Condition + " " + myLocationItem.WeatherDate.ToString(), oldInX + 10, inY, 30, new SolidColorBrush(Colors.Black), out inX, out inY);
            // Trial builds add a shadowed notice near the bottom-right corner of the photo.
            if (Global.IsTrial)
            {
                var point = new TextBlock();
                point.Text = "Created with trial version of 'Photo Weather'";
                point.Foreground = new SolidColorBrush(Colors.Black);
                point.Opacity = 0.8;
                picCanvas.Children.Add(point);
                // Shadow copy sits 8 pixels from the corner and the white copy 10, giving a
                // 2-pixel offset.
                Canvas.SetLeft(point, picCanvas.Width - point.ActualWidth - 8);
                Canvas.SetTop(point, picCanvas.Height - point.ActualHeight - 8);

                point = new TextBlock();
                point.Text = "Created with trial version of 'Photo Weather'";
                point.Foreground = new SolidColorBrush(Colors.White);
                picCanvas.Children.Add(point);
                Canvas.SetLeft(point, picCanvas.Width - point.ActualWidth - 10);
                Canvas.SetTop(point, picCanvas.Height - point.ActualHeight - 10);
            }

            // Render at scale 1 copies the canvas elements onto the photo pixels; Invalidate then
            // commits the drawing.
            wBitmap.Render(picCanvas, ts);
            wBitmap.Invalidate();

            using (IsolatedStorageFile rootFolder = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream fileStream = rootFolder.OpenFile(Global.ImageName, FileMode.Create))
                {
                    // Written as JPEG at quality 100, replacing the displayed file while the
                    // original stays untouched.
                    wBitmap.SaveJpeg(fileStream, wBitmap.PixelWidth, wBitmap.PixelHeight, 0, 100);
                }
            }
            // Reloads the page image so the stamped result appears.
            LoadLocalImage();
        }

        /// <summary>
        /// Closes the city list without fetching weather.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseSelectCityDialog();
        }

        /// <summary>
        /// Navigation is queued on the Dispatcher, like the settings page.
        /// </summary>
        private void menuAbout_Click(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() => NavigationService.Navigate(new Uri("/AboutBox.xaml", UriKind.Relative)));
        }

        /// <summary>
        /// Picking a city in the list acts at once, the same as pressing OK; the -1 check skips the
        /// change raised when the list is cleared on closing.
        /// </summary>
        private void lbSelectCity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbSelectCity.SelectedIndex == -1)
                return;
            var myLocItem = lbSelectCity.SelectedItem as MyLocationItem;
            CitySelected(myLocItem);
        }

        /// <summary>
        /// Loads a packaged resource into a bitmap; CreateOptions None decodes it right away rather
        /// than deferring.
        /// </summary>
        private BitmapImage ReadLocalImage(string Uri)
        {
            StreamResourceInfo sri = null;
            Uri iconUri = new Uri(Uri, UriKind.Relative);
            //using the application function to get a stream from our URI
            sri = Application.GetResourceStream(iconUri);
            BitmapImage img = new BitmapImage();
            img.CreateOptions = BitmapCreateOptions.None;
            // Decoding here makes the bitmap ready before it is rendered into the photo.
            img.SetSource(sri.Stream);
            return img;
        }

        /// <summary>
        /// Opens the store detail page; no product is set on the task here.
        /// </summary>
        private void menuBuy_Click(object sender, EventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        /// <summary>
        /// Rotates the original photo by 90 degrees, writes it back and replaces the displayed
        /// image with it, so any weather overlay is lost.
        /// </summary>
        private void menuRotate_Click(object sender, EventArgs e)
        {
            try
            {
                // Set directly because this click already runs on the UI thread.
                progressBar.Text = "Rotating...";
                progressBar.IsVisible = true;
                using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    MemoryStream buff;
                    using (IsolatedStorageFileStream fileStream = userStore.OpenFile(Global.ImageOriginalName, FileMode.Open))
                    {
                        // The cast gives null if RotateStream returns anything other than a
                        // MemoryStream, in which case the files are left unchanged.
                        buff = Global.RotateStream(fileStream, 90) as MemoryStream;
                    }
                    if (buff != null)
                    {
                        using (IsolatedStorageFileStream fileStream = userStore.OpenFile(Global.ImageOriginalName, FileMode.Create))
                        {
                            // The buffer is rewound to its start so CopyStream writes the whole
                            // rotated image.
                            buff.Seek(0, 0);
                            CopyStream(buff, fileStream);
                        }
                        // The old displayed file is deleted first because this CopyFile call has
                        // no overwrite flag.
                        if (userStore.FileExists(Global.ImageName))
                            userStore.DeleteFile(Global.ImageName);
                        userStore.CopyFile(Global.ImageOriginalName, Global.ImageName);
                        // Redisplays the rotated image and refreshes the button states.
                        LoadLocalImage();
                    }
                }
            }
            catch
            {
                MessageBox.Show("Error rotation image.");
            }
            finally
            {
                // HideProgress queues its update on the Dispatcher, so the indicator clears after
                // this handler returns.
                HideProgress();
            }
        }
    }
}
