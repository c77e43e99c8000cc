/*
 * Holds state shared across pages: the application-state keys passed between the list page and the
 * add/edit page, file names, the location collection and a JPEG rotation helper. SaveData hands
 * persistence to the running App's SaveData, which writes MyLocationsList to isolated storage.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Media;
using System.Windows.Resources;
using System.Xml.Serialization;

namespace PhotoWeather.Classes
{
    public static class Global
    {
        public static string Aps_editMode = "editMode";
        public static string Aps_editItem = "editItem";
        public static string Aps_editedItem = "editedItem";

        public static string ImageName = "image.jpg";
        public static string ImageOriginalName = "image_original.jpg";

        public static string geoAppID = "YOUR_GEO_APP_ID";
        public static bool IsTrial = true;

        /// <summary>
        /// Loaded from DATA_FILE at launch and activation and saved on deactivation and closing;
        /// pages bind to and change this single instance.
        /// </summary>
        public static ObservableCollection<MyLocationItem> MyLocationsList = new ObservableCollection<MyLocationItem>();
        internal static void SaveData()
        {
            (Application.Current as App).SaveData();
        }

        public static string DATA_FILE = "mylocations.dat";

        /// <summary>
        /// Rotates a JPEG stream clockwise by a non-negative multiple of 90 degrees. A multiple of
        /// 360 returns the input stream rewound. Any other accepted angle decodes the image and
        /// copies pixels into a bitmap, with width and height swapped for 90 and 270. It returns a
        /// new MemoryStream at position 0 holding a quality-100 JPEG.
        /// </summary>
        public static Stream RotateStream(Stream stream, int angle)
        {
            stream.Position = 0;
            if (angle % 90 != 0 || angle < 0) throw new ArgumentException();
            if (angle % 360 == 0) return stream;

            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(stream);

            WriteableBitmap wbSrc = new WriteableBitmap(bitmap);
            WriteableBitmap wbDest = null;

            if (angle % 180 == 0)
                wbDest = new WriteableBitmap(wbSrc.PixelWidth, wbSrc.PixelHeight);
            else
                wbDest = new WriteableBitmap(wbSrc.PixelHeight, wbSrc.PixelWidth);

            for (int x = 0; x < wbSrc.PixelWidth; x++)
                for (int y = 0; y < wbSrc.PixelHeight; y++)
                    switch (angle % 360)
                    {
                        case 90:
                            // For a 4x2 source the destination is 2 wide, and pixel (0,0) lands at
                            // index 1, the top-right corner, so source rows become columns from
                            // the right.
                            wbDest.Pixels[(wbSrc.PixelHeight - y - 1) + x * wbDest.PixelWidth] = wbSrc.Pixels[x + y * wbSrc.PixelWidth];
                            break;
                        case 180:
                            // Uses the source width as the row stride, which equals the
                            // destination width because the size is unchanged.
                            wbDest.Pixels[(wbSrc.PixelWidth - x - 1) + (wbSrc.PixelHeight - y - 1) * wbSrc.PixelWidth] = wbSrc.Pixels[x + y * wbSrc.PixelWidth];
                            break;
                        case 270:
                            // For the same 4x2 source, (0,0) lands at index 0+3*2=6, the
                            // bottom-left corner of the 2x4 result.
                            wbDest.Pixels[y + (wbSrc.PixelWidth - x - 1) * wbDest.PixelWidth] = wbSrc.Pixels[x + y * wbSrc.PixelWidth];
                            break;
                    }
            var ms = new MemoryStream();
            wbDest.SaveJpeg(ms, wbDest.PixelWidth, wbDest.PixelHeight, 0, 100);
            ms.Position = 0;
            return ms;
        }
    }
}
