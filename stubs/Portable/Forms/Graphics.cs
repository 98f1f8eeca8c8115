// Stand-in for Xamarin.Forms value types: Color, Font, Size, Point, Rectangle, SizeRequest and enums (Xamarin.Forms 2.x).
using System;
using System.Globalization;

namespace Xamarin.Forms;

public partial record struct Color
{
    public Color(double r, double g, double b, double a)
    {
        R = Math.Clamp(r, 0, 1); G = Math.Clamp(g, 0, 1); B = Math.Clamp(b, 0, 1); A = Math.Clamp(a, 0, 1);
    }

    public Color(double r, double g, double b) : this(r, g, b, 1) { }

    public double R { get; private init; }
    public double G { get; private init; }
    public double B { get; private init; }
    public double A { get; private init; }

    public static Color Default => new Color { R = -1, G = -1, B = -1, A = -1 };
    public static readonly Color Black = new Color(0, 0, 0), White = new Color(1, 1, 1);

    // #RGB, #ARGB, #RRGGBB, #AARRGGBB
    public static Color FromHex(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length <= 4) hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
        // Here a malformed string either throws from uint.Parse or still yields some color.
        // Xamarin.Forms instead returns Color.Default for any length other than 3, 4, 6 or 8 hex
        // digits.
        uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture) | (hex.Length == 6 ? 0xFF000000 : 0);
        return new Color((v >> 16 & 0xFF) / 255.0, (v >> 8 & 0xFF) / 255.0, (v & 0xFF) / 255.0, (v >> 24) / 255.0);
    }
}

[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public enum NamedSize { Default, Micro, Small, Medium, Large }

public partial record struct Font
{
    public string FontFamily { get; private init; }
    public double FontSize { get; private init; }
    public NamedSize NamedSize { get; private init; }
    public FontAttributes FontAttributes { get; private init; }
    public bool UseNamedSize => FontSize <= 0;

    public static Font Default => default(Font);
    public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
    public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
    public Font WithAttributes(FontAttributes attributes) => this with { FontAttributes = attributes };
}

public partial record struct Size(double Width, double Height)
{
    public static readonly Size Zero;
}

public partial record struct Rectangle(double X, double Y, double Width, double Height);

public partial record struct SizeRequest(Size Request, Size Minimum)
{
    public SizeRequest(Size request) : this(request, request) { }
}

public enum TextAlignment { Start, Center, End }
public enum Aspect { AspectFit, AspectFill, Fill }
public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop }
public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }
