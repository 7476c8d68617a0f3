// Stand-in for Syncfusion.Drawing (PointF, SizeF, Color): the plain value types the PDF and
// spreadsheet stand-ins take.
namespace Syncfusion.Drawing
{
    public struct PointF
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; }
        public float Y { get; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height) { Width = width; Height = height; }
        public float Width { get; }
        public float Height { get; }
    }

    public struct Color
    {
        internal byte R, G, B;

        public static Color FromArgb(int red, int green, int blue) =>
            new Color { R = (byte)red, G = (byte)green, B = (byte)blue };
    }
}
