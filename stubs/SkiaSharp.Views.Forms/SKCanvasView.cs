// Stand-in for SkiaSharp.Views.Forms (not served here): SKCanvasView paints for real into a raster
// SKSurface of its size (or WidthRequest/HeightRequest, else 100x100) when invalidated, and the
// Color.ToSKColor() extension.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        const int DefaultSize = 100;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The picture of the last paint; null before the first.</summary>
        public SKImage Snapshot { get; private set; }

        /// <summary>
        /// This paints at once into an offscreen raster surface and keeps the result in Snapshot.
        /// SkiaSharp's view instead schedules a redraw of its on-screen surface.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(PixelSize(Width, WidthRequest), PixelSize(Height, HeightRequest), SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                var previous = Snapshot;
                Snapshot = surface.Snapshot();
                previous?.Dispose();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        static int PixelSize(double size, double request)
        {
            if (size > 0)
            {
                return (int)Math.Ceiling(size);
            }
            return request > 0 ? (int)Math.Ceiling(request) : DefaultSize;
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
