using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhotoWeather.Classes;
using SkiaSharp;
using Xunit;

namespace PhotoWeather.Tests
{
    // one test a job, through the emulator's phone with the lines a user types
    public class JobTests
    {
        /// <summary>
        /// London is stored with unit type 1 and Paris with 0, which is why the My Locations list
        /// shows C after London and F after Paris, as the converter rule in RuleTests maps them.
        /// </summary>
        static readonly MyLocationItem London = Run.Place("44418", "London", "United Kingdom", "England", 1);
        static readonly MyLocationItem Paris = Run.Place("615702", "Paris", "France", "Ile-de-France", 0);

        [Fact]
        public void StartShowsMainPageWithPhotoButtonsOff()
        {
            Run.ClearStorage();
            // Weather is tapped before any photo is taken, while its app-bar button is still off,
            // so Tap finds it disabled and prints the refusal checked below.
            var output = Run.Phone("screen", "tap weather");
            Assert.Contains("navigated /MainPage.xaml", output);
            Assert.Contains("app bar: camera, weather (off), save (off), rotate (off)", output);
            // The trailing newline makes sure nothing follows about on the menu line.
            Assert.Contains("menu: settings, buy, about\n", output);
            Assert.Contains("nothing happens", output);
        }

        [Fact]
        public void TakePhotoShowsItAndTurnsButtonsOn_WeatherWithoutLocationsSaysSo()
        {
            Run.ClearStorage();
            var output = Run.Phone(Run.Photo(), "tap camera", "screen", "tap weather");
            // The photo from Run.Photo is 320x240 and is shown at that size. The canvas reports
            // 480x360 at its starting zoom, which is the base the pinch test measures against.
            Assert.Contains("image zoomTopImage: 320x240", output);
            Assert.Contains("canvas zoomCanvasOut: 480x360", output);
            Assert.Contains("app bar: camera, weather, save, rotate", output);
            Assert.Contains("message: There is no data in My Locations list.", output);
            // Taking the photo stores two files, the original and the one shown, and later jobs
            // such as rotate and weather work on both.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists(Global.ImageOriginalName) && store.FileExists(Global.ImageName));
        }

        [Fact]
        public void RotateTurnsThePhotoAQuarterClockwise()
        {
            Run.ClearStorage();
            var output = Run.Phone(Run.Photo(), "tap camera", "tap rotate", "screen");
            // A quarter turn clockwise maps a pixel (x, y) of the 320x240 photo to (239 - y, x) in
            // a 240x320 image. The red corner, x and y 0 to 15, therefore lands at x 224 to 239
            // and y 0 to 15, so (232, 8) is red and (8, 8) is not.
            Assert.Contains("image zoomTopImage: 240x320", output);
            foreach (var name in new[] { Global.ImageOriginalName, Global.ImageName })
                using (var rotated = Run.Stored(name))
                {
                    Assert.Equal(240, rotated.Width);
                    Assert.True(Run.IsRed(rotated.GetPixel(232, 8)));
                    Assert.False(Run.IsRed(rotated.GetPixel(8, 8)));
                }
        }

        [Fact]
        public void SaveWritesThePhotoToThePictureLibrary()
        {
            Run.ClearStorage();
            // The folder is removed first, so the file decoded below can only have come from this
            // run's save.
            if (Directory.Exists("SavedPictures"))
                Directory.Delete("SavedPictures", true);
            var output = Run.Phone(Run.Photo(), "tap camera", "tap save");
            Assert.Contains("message: Saved.", output);
            // The saved picture keeps the photo's unrotated width of 320.
            using (var saved = SKBitmap.Decode("SavedPictures/image.jpg"))
                Assert.Equal(320, saved.Width);
        }

        [Fact]
        public void PinchZoomsTheCanvasWithinTheBounds()
        {
            Run.ClearStorage();
            var output = Run.Phone(Run.Photo(), "tap camera", "pinch zoomTopImage 100 100 2", "screen",
                "pinch zoomTopImage 100 100 3", "screen", "pinch zoomTopImage 100 100 0.1", "screen");
            var sizes = output.Split('\n').Where(l => l.Contains("canvas zoomCanvasOut")).ToArray();
            // Starting from 480x360, a pinch of 2 gives twice that size. The pinch of 3 gives
            // 1440, three times the base width, not 2 × 3 × 480. The 0.1 pinch stops at the
            // starting 480x360 instead of shrinking to 48x36.
            Assert.Equal(new[] { "  canvas zoomCanvasOut: 960x720", "  canvas zoomCanvasOut: 1440x1080", "  canvas zoomCanvasOut: 480x360" }, sizes);
        }

        [Fact]
        public void MyLocationsListsWithUnitsAndRemovesAfterConfirmation()
        {
            Run.ClearStorage(London, Paris);
            var output = Run.Phone("tap settings", "screen", "hold lbMyLocations 0 remove", "screen");
            Assert.Contains("0: London, United Kingdom, England, C\n    1: Paris, France, Ile-de-France, F\n", output);
            // After the confirmation message, the last screen lists only Paris, so the removal
            // went through. The stored file also holds only Paris, so the removal is written to
            // storage and not only to the page's list.
            Assert.Contains("message: Confirmation: Remove location from list?", output);
            Assert.EndsWith("list lbMyLocations:\n    0: Paris, France, Ile-de-France, F\n  app bar: add\napp closed\n", output);
            Assert.Equal("Paris", Run.StoredLocations().Single().LocationName);
        }

        [Fact]
        public void MyLocationsAreKeptAcrossRuns()
        {
            Run.ClearStorage();
            Run.Phone("tap settings", "tap add", "type txtLocation rome", "select lbResult 0", "tap save", "home");
            var output = Run.Phone("tap settings", "screen");
            Assert.Contains("0: Rome, Italy, Lazio, F\n", output);
        }

        [Fact]
        public void AboutShowsVersionAndMarketplaceTasks_BuyFromMainMenu()
        {
            Run.ClearStorage();
            // Buy is tapped twice: once on the About page, and once from the main menu after back
            // returns there. That is why the details task is counted twice below.
            var output = Run.Phone("tap about", "screen", "tap buy", "tap rate and review", "tap more apps by Bluefinch Labs", "back", "tap buy");
            Assert.Contains("text txtVersion: Version 1.0.0.0\n  button buy\n", output);
            Assert.Contains("marketplace: rate and review this app", output);
            Assert.Contains("marketplace: search Applications for Bluefinch Labs", output);
            // Splitting on the text gives one more piece than there are matches, so 3 pieces mean
            // 2 details tasks.
            Assert.Equal(2, output.Split("marketplace: details of this app").Length - 1);
        }

        [Fact]
        public void AddLocationSearchesSelectsAndSaves()
        {
            Run.ClearStorage();
            var output = Run.Phone("tap settings", "tap add", "type txtLocation lo", "tap save", "screen",
                "type txtLocation lon", "screen", "select lbResult 0", "tap Celsius", "tap save", "screen");
            // With only two letters typed, the result list is still empty, and save with nothing
            // selected leaves the user on the Add location page with "-" as the selection.
            Assert.Contains("page /AddEditWheather.xaml\n  text PageTitle: Add location\n  textbox txtLocation: lo\n  list lbResult:\n  text txtSelectedLocation: -", output);
            Assert.Contains("    0: London, United Kingdom, England\n    1: London, Canada, Ontario\n    2: Long Beach", output);
            // Tapping the Celsius radio before save stores unit type 1, shown as C and checked in
            // storage below.
            Assert.Contains("page /MyLocations.xaml\n  list lbMyLocations:\n    0: London, United Kingdom, England, C\n", output);
            var stored = Run.StoredLocations().Single();
            Assert.Equal("44418", stored.LocationID);
            Assert.Equal(1, stored.UnitType);
        }

        [Fact]
        public void CancelAndBackLeaveWithoutAdding()
        {
            Run.ClearStorage();
            var output = Run.Phone("tap settings", "tap add", "type txtLocation lon", "select lbResult 0", "tap cancel",
                "tap add", "type txtLocation lon", "select lbResult 0", "back", "screen");
            // Cancel and back both leave the Add page without saving, so My Locations is still
            // empty on the last screen.
            Assert.EndsWith("page /MyLocations.xaml\n  list lbMyLocations:\n  app bar: add\napp closed\n", output);
        }

        [Fact]
        public void AddWeatherDrawsItOnThePhotoAndKeepsItTenMinutes()
        {
            Run.ClearStorage(London);
            var output = Run.Phone(Run.Photo(), "tap camera", "tap weather", "screen", "select lbSelectCity 0",
                "tap weather", "select lbSelectCity 0");
            Assert.Contains("list lbSelectCity:\n    0: London, United Kingdom\n  button ok\n  button cancel\n", output);
            Assert.Equal(1, output.Split("progress: Loading weather...").Length - 1);
            var item = Run.StoredLocations().Single();
            Assert.Equal(7, item.Temperature);
            Assert.Equal("Cloudy", item.Condition);
            // WeatherDate is compared with UtcNow, so it must be stored in UTC; a local time would
            // fail this wherever the offset is two minutes or more.
            Assert.True(Math.Abs((item.WeatherDate - DateTime.UtcNow).TotalMinutes) < 2);
            using (var original = Run.Stored(Global.ImageOriginalName))
            using (var drawn = Run.Stored(Global.ImageName))
            {
                // Range(top, bottom - top) covers rows top through bottom - 1. For example,
                // (drawn, 15, 70) scans rows 15 to 69 across the full width for any near-white
                // pixel.
                Func<SKBitmap, int, int, bool> white = (b, top, bottom) =>
                    Enumerable.Range(top, bottom - top).Any(y => Enumerable.Range(0, b.Width).Any(x => Run.IsWhite(b.GetPixel(x, y))));
                // The blue photo with its red corner has no white anywhere, so white in the drawn
                // image can only come from the drawing.
                Assert.False(white(original, 0, 240));
                Assert.True(white(drawn, 15, 70));    // temperature, place, condition
                Assert.True(white(drawn, 200, 235));  // trial watermark
            }
        }

        [Fact]
        public void UnknownPlaceShowsTheErrorAndLeavesThePhoto_BackClosesTheCityDialog()
        {
            Run.ClearStorage(Run.Place("1", "Nowhere", "", "", 0));
            var output = Run.Phone(Run.Photo(), "tap camera", "tap weather", "select lbSelectCity 0",
                "tap weather", "back", "screen");
            // The missing condition surfaces as the null-reference message. The photo files stay
            // byte for byte the same, so nothing is drawn on a failed load.
            Assert.Contains("message: Object reference not set to an instance of an object.", output);
            using (var original = Run.Stored(Global.ImageOriginalName))
            using (var shown = Run.Stored(Global.ImageName))
                Assert.Equal(original.Bytes, shown.Bytes);
            // Back closes the city dialog and stays on the main page, which still shows the
            // unchanged photo with all its buttons on.
            Assert.EndsWith("page /MainPage.xaml\n  canvas zoomCanvasOut: 480x360\n  image zoomTopImage: 320x240 in zoomTopImage.png\n"
                + "  app bar: camera, weather, save, rotate\n  menu: settings, buy, about\napp closed\n", output);
        }
    }
}
