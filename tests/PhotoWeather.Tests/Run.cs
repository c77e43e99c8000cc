using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Emulator;
using Microsoft.Extensions.Hosting;
using PhotoWeather.Classes;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoWeather.Tests
{
    // starts the app in the emulator's phone, with the Yahoo stand-in on a free port as its proxy
    static class Run
    {
        /// <summary>
        /// This static field starts the server the first time Run is used, so one server serves the
        /// whole test run.
        /// </summary>
        static readonly string Proxy = StartYahoo();

        static string StartYahoo()
        {
            // Port 0 lets the system choose a free port, and Urls.First then gives the address
            // actually bound.
            var server = YahooApis.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.Start();
            return server.Urls.First();
        }

        // a new start of the app (its static state fresh), the user's lines, then the app closes
        public static string Phone(params string[] lines)
        {
            // The app's static list is emptied so that locations held in memory by an earlier run
            // cannot leak into this one. Only what is in storage carries over.
            Global.MyLocationsList = new ObservableCollection<MyLocationItem>();
            var output = new StringWriter();
            var phone = new Phone(output, Proxy);
            phone.Start();
            foreach (var line in lines)
                Assert.True(phone.Do(line), output.ToString());
            phone.Close();
            return output.ToString();
        }

        /// <summary>
        /// Every stored file is deleted. A data file is written only when locations are given, so a
        /// call with none leaves no data file at all, unlike the stored empty list that RuleTests
        /// checks.
        /// </summary>
        public static void ClearStorage(params MyLocationItem[] myLocations)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var file in store.GetFileNames())
                    store.DeleteFile(file);
                if (myLocations.Length > 0)
                    using (var writer = new BinaryWriter(store.OpenFile(Global.DATA_FILE, FileMode.Create)))
                        writer.WriteList(new ObservableCollection<MyLocationItem>(myLocations));
            }
        }

        public static MyLocationItem Place(string woeid, string name, string country, string admin1, int unitType)
        {
            return new MyLocationItem { LocationID = woeid, LocationName = name, LocationCountry = country, LocationAdmin1 = admin1, UnitType = unitType };
        }

        /// <summary>
        /// FileMode.Open throws if no data file exists, so this is only for tests that stored or
        /// saved locations.
        /// </summary>
        public static ObservableCollection<MyLocationItem> StoredLocations()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new BinaryReader(store.OpenFile(Global.DATA_FILE, FileMode.Open)))
                return reader.ReadObservableCollection<MyLocationItem>();
        }

        public static SKBitmap Stored(string name)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var file = store.OpenFile(name, FileMode.Open))
                return SKBitmap.Decode(file);
        }

        // a 320x240 blue photo with a red 16x16 top-left corner
        public static string Photo()
        {
            // Each call writes the same file again, so every test gets an identical photo.
            var path = Path.GetFullPath("photo.jpg");
            using (var bitmap = new SKBitmap(320, 240))
            using (var canvas = new SKCanvas(bitmap))
            using (var file = File.Create(path))
            {
                canvas.Clear(new SKColor(60, 90, 140));
                canvas.DrawRect(0, 0, 16, 16, new SKPaint { Color = SKColors.Red });
                canvas.Flush();
                // JPEG compression shifts the colours a little, which is why IsRed and IsWhite
                // test ranges instead of exact values.
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 95);
            }
            // The result is a ready gesture line; RuleTests strips the "photo " prefix to get the
            // path.
            return "photo " + path;
        }

        /// <summary>
        /// For example, pure red (255, 0, 0) passes, and the background (60, 90, 140) fails on
        /// every channel.
        /// </summary>
        public static bool IsRed(SKColor c) { return c.Red > 200 && c.Green < 80 && c.Blue < 80; }

        public static bool IsWhite(SKColor c) { return c.Red > 200 && c.Green > 200 && c.Blue > 200; }
    }
}
