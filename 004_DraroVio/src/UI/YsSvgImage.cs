/*
 * Draws an SVG scaled to fit inside a transparent frame with no padding, loading it either from
 * the embedded resource named by ResourceId or from the file path in FileName. Setting either
 * bindable property invalidates the hosted SkiaSharp canvas. The paint handler then reopens the
 * source, and LoadSvg clears the canvas and draws the picture centered, scaled by the smaller axis
 * ratio.
 */
using System;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsSvgImage : Frame
    {
        public static readonly BindableProperty ResourceIdProperty =
            BindableProperty.Create(
                nameof(ResourceId), typeof(string), typeof(YsSvgImage), null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: RedrawCanvas);

        public static readonly BindableProperty FileNameProperty =
            BindableProperty.Create(
                nameof(FileName), typeof(string), typeof(YsSvgImage), null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: RedrawCanvas);

        /// <summary>
        /// The canvas is the frame's Content, and every redraw goes through its PaintSurface event.
        /// </summary>
        private readonly SKCanvasView _canvasView = new SKCanvasView();

        public YsSvgImage()
        {
            Padding = 0;

            // Seta propriedades para não consumir um espaço padrão na tela.
            HasShadow = false;
            BackgroundColor = Color.Transparent;

            Content = _canvasView;
            _canvasView.PaintSurface += CanvasViewOnPaintSurface;
        }

        public string ResourceId
        {
            get { return (string)GetValue(ResourceIdProperty); }
            set { SetValue(ResourceIdProperty, value); }
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// BindableProperty callbacks are static, so this one only requests a repaint, and the SVG
        /// is loaded later in the paint handler.
        /// </summary>
        private static void RedrawCanvas(BindableObject bindable, object oldvalue, object newvalue)
        {
            (bindable as YsSvgImage)?._canvasView.InvalidateSurface();
        }

        private void CanvasViewOnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // With neither source set, the surface is left as it was and is not cleared.
            if (string.IsNullOrEmpty(ResourceId) && string.IsNullOrEmpty(FileName))
            {
                return;
            }
            // ResourceId takes precedence whenever it is non-empty, even if FileName is also set.
            if (!string.IsNullOrEmpty(ResourceId))
            {
                // The stream is reopened and the SVG parsed again on every paint rather than
                // cached.
                using (var stream = Reg.AppAssembly.GetManifestResourceStream(ResourceId))
                {
                    LoadSvg(stream, args);
                }
            }
            else
            {
                using (var stream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    LoadSvg(stream, args);
                }
            }
        }

        private void LoadSvg(System.IO.Stream stream, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;
            canvas.Clear();

            var svg = new SKSvg();
            svg.Load(stream);

            var info = args.Info;
            // Example: a 200x100 surface and a 50x50 view box give ratios 4 and 2, and the smaller
            // one, 2, draws a 100x100 image centered with 50 pixels free on each side.
            canvas.Translate(info.Width / 2f, info.Height / 2f);

            var boundingBox = svg.ViewBox;
            var xRatio = info.Width / boundingBox.Width;
            var yRatio = info.Height / boundingBox.Height;

            var ratio = Math.Min(xRatio, yRatio);

            canvas.Scale(ratio);
            // Applied after the scale, so it moves in SVG units and puts the view box center on
            // the surface center.
            canvas.Translate(-boundingBox.MidX, -boundingBox.MidY);

            canvas.DrawPicture(svg.Picture);
        }
    }
}
