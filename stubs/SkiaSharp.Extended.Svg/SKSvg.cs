// Stand-in for SkiaSharp.Extended.Svg.SKSvg: reads an SVG's viewBox (or width and height) and records its
// path, rect, circle, ellipse, line, polyline and polygon shapes, with their fill and stroke colours, into
// an SKPicture. Transforms, gradients and text are not drawn.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        public SKRect ViewBox { get; private set; }
        public SKPicture Picture { get; private set; }

        public SKPicture Load(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            var box = Numbers((string)root.Attribute("viewBox"));
            ViewBox = box.Length == 4
                ? SKRect.Create(box[0], box[1], box[2], box[3])
                : SKRect.Create(Number((string)root.Attribute("width")), Number((string)root.Attribute("height")));
            using (var recorder = new SKPictureRecorder())
            {
                var canvas = recorder.BeginRecording(ViewBox);
                // Every descendant element is drawn, including shapes inside defs. SKSvg keeps
                // defs for reference and does not draw them.
                foreach (var element in root.Descendants())
                    using (var path = Shape(element))
                    {
                        if (path == null)
                            continue;
                        var fill = Paint(element, "fill", "black");
                        var stroke = Paint(element, "stroke", "none");
                        if (fill != null) using (var paint = new SKPaint { IsAntialias = true, Color = fill.Value }) canvas.DrawPath(path, paint);
                        // A stroke width below 1, including a missing one, is drawn here as 1.
                        // SKSvg strokes with the width the element gives.
                        if (stroke != null)
                            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, Color = stroke.Value, StrokeWidth = Math.Max(1, Number(Attribute(element, "stroke-width"))) })
                                canvas.DrawPath(path, paint);
                    }
                Picture = recorder.EndRecording();
            }
            return Picture;
        }

        static SKPath Shape(XElement e)
        {
            float A(string name) => Number((string)e.Attribute(name));
            var path = new SKPath();
            switch (e.Name.LocalName)
            {
                case "path": return SKPath.ParseSvgPathData((string)e.Attribute("d") ?? "");
                case "rect": path.AddRoundRect(SKRect.Create(A("x"), A("y"), A("width"), A("height")), A("rx"), A("ry") > 0 ? A("ry") : A("rx")); break;
                case "circle": path.AddCircle(A("cx"), A("cy"), A("r")); break;
                case "ellipse": path.AddOval(new SKRect(A("cx") - A("rx"), A("cy") - A("ry"), A("cx") + A("rx"), A("cy") + A("ry"))); break;
                case "line": path.MoveTo(A("x1"), A("y1")); path.LineTo(A("x2"), A("y2")); break;
                case "polyline":
                case "polygon":
                    var p = Numbers((string)e.Attribute("points"));
                    path.AddPoly(Enumerable.Range(0, p.Length / 2).Select(i => new SKPoint(p[2 * i], p[2 * i + 1])).ToArray(), e.Name.LocalName == "polygon");
                    break;
                default: path.Dispose(); return null;
            }
            return path;
        }

        /// <summary>The attribute, or the same property in the element's or its groups' style.</summary>
        static string Attribute(XElement e, string name)
        {
            for (; e != null; e = e.Parent)
            {
                var style = ((string)e.Attribute("style") ?? "").Split(';').Select(s => s.Split(':')).FirstOrDefault(s => s.Length == 2 && s[0].Trim() == name);
                var value = style?[1].Trim() ?? (string)e.Attribute(name);
                if (value != null) return value;
            }
            return null;
        }

        static SKColor? Paint(XElement e, string name, string byDefault)
        {
            var value = Attribute(e, name) ?? byDefault;
            var named = typeof(SKColors).GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null);
            if (!(named is SKColor color) && (value == "none" || !SKColor.TryParse(value, out color)))
                return null;
            var opacity = Attribute(e, name + "-opacity");
            return opacity == null ? color : color.WithAlpha((byte)(255 * Math.Min(1, Number(opacity))));
        }

        static float Number(string s) =>
            float.TryParse(new string((s ?? "").TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-' || c == 'e').ToArray()), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : 0;

        static float[] Numbers(string s) =>
            (s ?? "").Split(new[] { ' ', ',', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
    }
}
