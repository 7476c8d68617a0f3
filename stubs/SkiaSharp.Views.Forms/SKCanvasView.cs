// Stand-in for SkiaSharp.Views.Forms' SKCanvasView and SKPaintSurfaceEventArgs: InvalidateSurface paints the
// view, once it has a size, on a SkiaSharp raster surface of that size through PaintSurface; the picture
// drawn is kept in LastSnapshot for stubs/Phone.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>What the last paint drew (null before the first).</summary>
        public SKImage LastSnapshot { get; private set; }

        public void InvalidateSurface()
        {
            if (Width <= 0 || Height <= 0 || PaintSurface == null)
                return;
            var info = new SKImageInfo((int)Math.Ceiling(Width), (int)Math.Ceiling(Height));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface(this, new SKPaintSurfaceEventArgs(surface, info));
                LastSnapshot?.Dispose();
                LastSnapshot = surface.Snapshot();
            }
        }
    }
}
