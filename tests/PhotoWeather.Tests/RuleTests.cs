/*
 * Checks the lower-level rules the job tests rest on: the binary format of the My Locations list,
 * how a stored date that cannot be read comes back, the unit converter's letters, and the angles
 * RotateStream accepts. Most tests call the app's classes directly. The first also runs the phone
 * once, to show that a stored empty list counts as having no locations.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using PhotoWeather.Classes;
using SkiaSharp;
using Xunit;

namespace PhotoWeather.Tests
{
    // the rules the jobs rest on
    public class RuleTests
    {
        [Fact]
        public void MyLocationsRoundTrip_EmptyReadsBackAsNullAndStartsEmpty()
        {
            var taken = new DateTime(2026, 12, 11, 14, 50, 0);
            var item = new MyLocationItem { LocationName = "Rome", LocationCountry = "Italy", LocationAdmin1 = "Lazio", LocationID = "721943", UnitType = 1, Condition = "Showers", Temperature = 14, TakenAt = taken, WeatherDate = taken, WeatherCode = "11" };
            var stream = new MemoryStream();
            // Two lists are written back to back into one stream. Neither writer is disposed, so
            // the stream stays open for the second writer and for the reader.
            new BinaryWriter(stream).WriteList(new ObservableCollection<MyLocationItem> { item });
            new BinaryWriter(stream).WriteList(new ObservableCollection<MyLocationItem>());
            stream.Position = 0;
            var reader = new BinaryReader(stream);
            var read = Assert.Single(reader.ReadObservableCollection<MyLocationItem>());
            Assert.Equal(new object[] { "Rome", "Italy", "Lazio", "721943", 1, "Showers", 14, taken, taken, "11" },
                new object[] { read.LocationName, read.LocationCountry, read.LocationAdmin1, read.LocationID, read.UnitType, read.Condition, read.Temperature, read.TakenAt, read.WeatherDate, read.WeatherCode });
            // The second, empty list reads back as null rather than as an empty collection.
            Assert.Null(reader.ReadObservableCollection<MyLocationItem>());

            // This time an empty list is stored as the data file, and the weather tap must still
            // report that My Locations has no data.
            Run.ClearStorage();
            using (var store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new BinaryWriter(store.OpenFile(Global.DATA_FILE, FileMode.Create)))
                writer.WriteList(new ObservableCollection<MyLocationItem>());
            var output = Run.Phone(Run.Photo(), "tap camera", "tap weather");
            Assert.Contains("message: There is no data in My Locations list.", output);
        }

        [Fact]
        public void UnreadableStoredDateReadsAsMinValue()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0);
            // The fields are written in the layout Read expects, but the date fields hold text
            // that is not a date, or nothing.
            foreach (var text in new[] { "Rome", "Italy", "Lazio", "721943" })
                writer.Write(text);
            writer.Write(0);
            writer.Write("Showers");
            writer.Write(57);
            writer.Write("not a date");
            writer.Write("");
            writer.Write("");
            writer.Write("11");
            stream.Position = 0;
            var item = new MyLocationItem();
            item.Read(new BinaryReader(stream));
            // Both unreadable dates fall back to DateTime.MinValue, and WeatherCode, read after
            // them, still comes out as "11". So a bad date does not throw or shift the fields that
            // follow it.
            Assert.Equal(DateTime.MinValue, item.TakenAt);
            Assert.Equal(DateTime.MinValue, item.WeatherDate);
            Assert.Equal("11", item.WeatherCode);
        }

        [Fact]
        public void UnitTypeConvertsToFOrC()
        {
            var converter = new UnitTypeToStringConverter();
            Assert.Equal("F", converter.Convert(0, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("C", converter.Convert(1, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("", converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void RotateStreamTakesRightAnglesOnly()
        {
            using (var photo = File.OpenRead(Run.Photo().Substring("photo ".Length)))
            {
                // A turn of 0 or 360 hands back the very same stream instance, with no new image
                // made.
                Assert.Same(photo, Global.RotateStream(photo, 0));
                Assert.Same(photo, Global.RotateStream(photo, 360));
                Assert.Throws<ArgumentException>(() => Global.RotateStream(photo, -90));
                Assert.Throws<ArgumentException>(() => Global.RotateStream(photo, 45));
                // Each row is an angle followed by a pixel that must be red afterwards. At 180 the
                // red 16x16 corner of the 320x240 photo moves to x 304 to 319 and y 224 to 239, so
                // (312, 232) is red. At 270 the image becomes 240x320 and (x, y) maps to (y, 319 -
                // x), so the corner covers x 0 to 15 and y 304 to 319, and (8, 312) is red.
                foreach (var turn in new[] { new[] { 180, 312, 232 }, new[] { 270, 8, 312 } })
                {
                    var rotated = Global.RotateStream(photo, turn[0]);
                    using (var bitmap = SKBitmap.Decode(rotated))
                        Assert.True(Run.IsRed(bitmap.GetPixel(turn[1], turn[2])), turn[0] + "°");
                }
            }
        }
    }
}
