// Stand-in for CoreGraphics' geometry structs (CGPoint, CGSize, CGRect) as Xamarin.iOS binds them.
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public nfloat X;
        public nfloat Y;
        public static readonly CGPoint Empty;
        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
        public CGPoint(float x, float y) { X = x; Y = y; }
        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);
        public override bool Equals(object obj) => obj is CGPoint p && p == this;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    public struct CGSize
    {
        public nfloat Width;
        public nfloat Height;
        public static readonly CGSize Empty;
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
        public CGSize(float width, float height) { Width = width; Height = height; }
        public CGSize(CGSize size) { Width = size.Width; Height = size.Height; }
        public bool IsEmpty => Width == 0 && Height == 0;
        public static bool operator ==(CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGSize a, CGSize b) => !(a == b);
        public static implicit operator CGSize(System.Drawing.SizeF s) => new CGSize(s.Width, s.Height);
        public override bool Equals(object obj) => obj is CGSize s && s == this;
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    public struct CGRect
    {
        public CGPoint Location;
        public CGSize Size;
        public static readonly CGRect Empty;
        public static readonly CGRect Null = new CGRect(nfloat.PositiveInfinity, nfloat.PositiveInfinity, 0, 0);

        public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) : this(new CGPoint(x, y), new CGSize(width, height)) { }
        public CGRect(double x, double y, double width, double height) : this(new CGPoint(x, y), new CGSize(width, height)) { }
        public CGRect(float x, float y, float width, float height) : this(new CGPoint(x, y), new CGSize(width, height)) { }

        public nfloat X { get => Location.X; set => Location.X = value; }
        public nfloat Y { get => Location.Y; set => Location.Y = value; }
        public nfloat Width { get => Size.Width; set => Size.Width = value; }
        public nfloat Height { get => Size.Height; set => Size.Height = value; }
        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;
        public nfloat GetMinX() => X;
        public nfloat GetMinY() => Y;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
        public nfloat GetMaxX() => X + Width;
        public nfloat GetMaxY() => Y + Height;
        public bool IsEmpty => Width <= 0 || Height <= 0;

        public void Offset(nfloat dx, nfloat dy) { X += dx; Y += dy; }
        public void Offset(double dx, double dy) { X += (nfloat)dx; Y += (nfloat)dy; }
        public void Inflate(nfloat dx, nfloat dy) { X -= dx; Y -= dy; Width += 2 * dx; Height += 2 * dy; }
        public bool Contains(CGPoint p) => p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
        /// <summary>
        /// An inset larger than half the width or height leaves a negative size here, whereas Core
        /// Graphics' CGRectInset gives the null rectangle in that case.
        /// </summary>
        public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);

        public static bool operator ==(CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
        public static bool operator !=(CGRect a, CGRect b) => !(a == b);
        public static implicit operator CGRect(System.Drawing.RectangleF r) => new CGRect(r.X, r.Y, r.Width, r.Height);
        public override bool Equals(object obj) => obj is CGRect r && r == this;
        public override int GetHashCode() => HashCode.Combine(Location, Size);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }
}
