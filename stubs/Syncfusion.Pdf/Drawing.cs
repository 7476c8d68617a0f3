// Stand-in for Syncfusion.Drawing (PointF, SizeF, Color): the plain value types the PDF and
// spreadsheet stand-ins take.
namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height) { Width = width; Height = height; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public struct Color
    {
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public static Color FromArgb(int red, int green, int blue) =>
            new Color { R = (byte)red, G = (byte)green, B = (byte)blue };
    }
}
