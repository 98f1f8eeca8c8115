// Stand-ins for CoreGraphics' CGImage (pixels in a SkiaSharp SKBitmap), CGColor and CGAffineTransform (Xamarin.iOS).
using System;
using SkiaSharp;

namespace CoreGraphics
{
    public partial class CGImage : IDisposable
    {
        internal CGImage(SKBitmap bitmap) { Bitmap = bitmap; }

        // Stand-in member: the pixels.
        public SKBitmap Bitmap { get; }

        public nint Width => Bitmap.Width;

        public nint Height => Bitmap.Height;

        // Like releasing the native handle: whoever else holds the image keeps its pixels.
        public void Dispose() { }
    }

    public partial class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Components = new[] { red, green, blue, alpha };
        }

        public nfloat[] Components { get; }

        public nfloat Alpha => Components[3];

        internal SKColor ToSKColor() => new SKColor(Byte(0), Byte(1), Byte(2), Byte(3));

        byte Byte(int i) => (byte)Math.Round(Math.Clamp((double)Components[i], 0, 1) * 255);
    }

    public struct CGAffineTransform
    {
        public nfloat xx, yx, xy, yy, x0, y0;

        public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
        {
            this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
        }

        public static CGAffineTransform MakeIdentity() => new CGAffineTransform(1, 0, 0, 1, 0, 0);

        public static CGAffineTransform MakeScale(nfloat sx, nfloat sy) => new CGAffineTransform(sx, 0, 0, sy, 0, 0);
    }
}
