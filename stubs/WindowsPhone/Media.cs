// Stand-in for Silverlight's System.Windows.Media and .Imaging on Windows Phone 7.1: only the members that
// PhotoWeather and the emulator use. Decoding, encoding, drawing and measuring text hand on to SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public static class Colors
    {
        public static Color Black { get { return new Color { A = 255 }; } }
        public static Color White { get { return new Color { A = 255, R = 255, G = 255, B = 255 }; } }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class ImageSource { }

    public abstract class GeneralTransform
    {
        public abstract Point Transform(Point point);

        public Rect TransformBounds(Rect rect)
        {
            var a = Transform(new Point(rect.X, rect.Y));
            var b = Transform(new Point(rect.X + rect.Width, rect.Y + rect.Height));
            return new Rect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
        }
    }

    public abstract class Transform : GeneralTransform { }

    public class ScaleTransform : Transform
    {
        public ScaleTransform() { ScaleX = 1; ScaleY = 1; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(CenterX + (point.X - CenterX) * ScaleX, CenterY + (point.Y - CenterY) * ScaleY);
        }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }

        public override Point Transform(Point point)
        {
            return new Point(point.X + X, point.Y + Y);
        }
    }

    public class TransformGroup : Transform
    {
        public TransformGroup() { Children = new List<Transform>(); }
        public List<Transform> Children { get; private set; }

        public override Point Transform(Point point)
        {
            foreach (var child in Children)
                point = child.Transform(point);
            return point;
        }
    }

    internal static class Fonts
    {
        internal static SKFont Of(double size) { return new SKFont(SKTypeface.Default, (float)size); }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None }

    // keeps its picture as ARGB ints, as Silverlight does
    public class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            var bytes = new MemoryStream();
            streamSource.CopyTo(bytes);
            using (var decoded = SKBitmap.Decode(bytes.ToArray()))
            using (var bitmap = decoded.Copy(SKColorType.Bgra8888))
            {
                PixelWidth = bitmap.Width;
                PixelHeight = bitmap.Height;
                pixels = MemoryMarshal.Cast<byte, int>(bitmap.GetPixelSpan()).ToArray();
            }
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            return bitmap;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            pixels = (int[])source.pixels.Clone();
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get { return pixels; } }

        /// <summary>
        /// Empty here, since readers use Pixels directly; in Silverlight it must be called before
        /// changed pixels are redrawn on screen.
        /// </summary>
        public void Invalidate() { }

        // draws a Canvas's Image and TextBlock children at their Canvas.Left/Top
        public void Render(UIElement element, Transform transform)
        {
            // The transform argument is ignored, and only the direct children of a Panel are
            // drawn, without Visibility or RenderTransform; Silverlight's Render draws the whole
            // element tree through the given transform.
            using (var bitmap = ToSkia())
            using (var canvas = new SKCanvas(bitmap))
            {
                foreach (var child in ((Panel)element).Children)
                {
                    float left = (float)Canvas.GetLeft(child), top = (float)Canvas.GetTop(child);
                    var image = child as Image;
                    var text = child as TextBlock;
                    if (image != null)
                        using (var source = ((BitmapSource)image.Source).ToSkia())
                            canvas.DrawBitmap(source, left, top);
                    else if (text != null)
                    {
                        var color = ((SolidColorBrush)text.Foreground).Color;
                        var font = Fonts.Of(text.FontSize);
                        var paint = new SKPaint { Color = new SKColor(color.R, color.G, color.B, (byte)(color.A * text.Opacity)), IsAntialias = true };
                        canvas.DrawText(text.Text, left, top - font.Metrics.Ascent, SKTextAlign.Left, font, paint);
                    }
                }
                canvas.Flush();
                Marshal.Copy(bitmap.GetPixels(), pixels, 0, pixels.Length);
            }
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // targetWidth, targetHeight and orientation are ignored, so the JPEG keeps the
            // bitmap's own size, while the library's SaveJpeg scales to the target size.
            using (var skia = bitmap.ToSkia())
                skia.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
