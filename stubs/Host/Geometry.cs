// Stand-in for the CAD host's geometry and colour types. Not the host's code.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>
        /// Writes x,y,z in invariant culture without the parentheses that AutoCAD's Point3d puts
        /// around them.
        /// </summary>
        public override string ToString()
        {
            return System.FormattableString.Invariant($"{X},{Y},{Z}");
        }

        internal static Point3d Parse(string text)
        {
            string[] parts = text.Split(',');
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            return new Point3d(double.Parse(parts[0], invariant), double.Parse(parts[1], invariant), double.Parse(parts[2], invariant));
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByBlock,
        ByColor,
        ByAci
    }

    /// <summary>
    /// A colour by layer, by index, by RGB or from a colour book. Written in the drawing file as
    /// "bylayer", "7", "255,0,0" or "book/Book name/Colour name/index/r,g,b".
    /// </summary>
    public class Color
    {
        private Color()
        {
        }

        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public string BookName { get; private set; }
        public string ColorName { get; private set; }
        public System.Drawing.Color ColorValue { get; private set; }

        public bool HasBookName
        {
            get { return !string.IsNullOrEmpty(BookName); }
        }

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            return new Color { ColorMethod = method, ColorIndex = index };
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { ColorMethod = ColorMethod.ByColor, ColorValue = System.Drawing.Color.FromArgb(red, green, blue) };
        }

        public override string ToString()
        {
            if (HasBookName)
            {
                return string.Format("book/{0}/{1}/{2}/{3},{4},{5}", BookName, ColorName, ColorIndex, ColorValue.R, ColorValue.G, ColorValue.B);
            }
            switch (ColorMethod)
            {
                case ColorMethod.ByLayer:
                    return "BYLAYER";
                case ColorMethod.ByBlock:
                    return "BYBLOCK";
                case ColorMethod.ByColor:
                    return string.Format("{0},{1},{2}", ColorValue.R, ColorValue.G, ColorValue.B);
                default:
                    return ColorIndex.ToString();
            }
        }

        internal static Color Parse(string text)
        {
            string[] parts = text.Split('/');
            if (parts.Length == 5 && parts[0] == "book")
            {
                Color color = Parse(parts[4]);
                color.BookName = parts[1];
                color.ColorName = parts[2];
                color.ColorIndex = short.Parse(parts[3]);
                return color;
            }
            if (string.Equals(text, "bylayer", System.StringComparison.OrdinalIgnoreCase))
            {
                return FromColorIndex(ColorMethod.ByLayer, 256);
            }
            if (string.Equals(text, "byblock", System.StringComparison.OrdinalIgnoreCase))
            {
                return FromColorIndex(ColorMethod.ByBlock, 0);
            }
            string[] rgb = text.Split(',');
            if (rgb.Length == 3)
            {
                return FromRgb(byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]));
            }
            return FromColorIndex(ColorMethod.ByAci, short.Parse(text));
        }
    }

    public struct Transparency
    {
        private readonly byte? _alpha;

        internal Transparency(byte alpha)
        {
            _alpha = alpha;
        }

        /// <summary>The default value is by layer.</summary>
        public bool IsByLayer
        {
            get { return _alpha == null; }
        }

        public override string ToString()
        {
            return IsByLayer ? "bylayer" : _alpha.ToString();
        }
    }
}
