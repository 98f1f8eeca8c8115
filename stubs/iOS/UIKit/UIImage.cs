// Stand-in for UIKit.UIImage (Xamarin.iOS): a CGImage with a scale and an orientation, decoded and encoded with SkiaSharp.
using System;
using System.IO;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace UIKit
{
    public enum UIImageOrientation
    {
        Up, Down, Left, Right, UpMirrored, DownMirrored, LeftMirrored, RightMirrored,
    }

    public partial class UIImage : NSObject
    {
        // EXIF origin (1..8) -> orientation, as iOS reads a photo's.
        static readonly UIImageOrientation[] origins =
        {
            UIImageOrientation.Up, UIImageOrientation.Up, UIImageOrientation.UpMirrored, UIImageOrientation.Down,
            UIImageOrientation.DownMirrored, UIImageOrientation.LeftMirrored, UIImageOrientation.Right,
            UIImageOrientation.RightMirrored, UIImageOrientation.Left,
        };

        UIImage(CGImage image, nfloat scale, UIImageOrientation orientation)
        {
            CGImage = image;
            CurrentScale = scale;
            Orientation = orientation;
        }

        // As Xamarin.iOS, the constructors throw where iOS's init returns nil; the static factories return null.
        public UIImage(string filename) : this(FromFile(filename) ?? throw Nil("initWithContentsOfFile:")) { }

        public UIImage(NSData data) : this(LoadFromData(data) ?? throw Nil("initWithData:")) { }

        UIImage(UIImage other) : this(other.CGImage, other.CurrentScale, other.Orientation) { }

        static Exception Nil(string selector) =>
            new Exception($"Could not initialize an instance of the type 'UIKit.UIImage': the native '{selector}' method returned nil.");

        public static UIImage FromFile(string filename)
        {
            if (filename == null || !File.Exists(filename))
                return null;
            var name = Path.GetFileNameWithoutExtension(filename);
            return Decode(File.ReadAllBytes(filename), name.Contains("@3x") ? 3 : name.Contains("@2x") ? 2 : 1);
        }

        // The bundle is the app's folder (the current folder); a name without extension is a PNG.
        public static UIImage FromBundle(string name) =>
            string.IsNullOrEmpty(name) ? null : FromFile(name) ?? (Path.HasExtension(name) ? null : FromFile(name + ".png"));

        public static UIImage LoadFromData(NSData data) => data == null ? null : Decode(data.bytes, 1);

        public static UIImage FromImage(CGImage image, nfloat scale, UIImageOrientation orientation) =>
            image == null ? null : new UIImage(image, scale, orientation);

        static UIImage Decode(byte[] bytes, nfloat scale)
        {
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
            {
                var bitmap = codec == null ? null : SKBitmap.Decode(codec);
                return bitmap == null ? null : new UIImage(new CGImage(bitmap), scale, origins[(int)codec.EncodedOrigin % 9]);
            }
        }

        public CGImage CGImage { get; }

        public nfloat CurrentScale { get; }

        public UIImageOrientation Orientation { get; }

        bool Turned => Orientation == UIImageOrientation.Left || Orientation == UIImageOrientation.Right
            || Orientation == UIImageOrientation.LeftMirrored || Orientation == UIImageOrientation.RightMirrored;

        // In points, as shown (a photo turned by its orientation has its sides swapped).
        public CGSize Size => Turned
            ? new CGSize((nfloat)CGImage.Height / CurrentScale, (nfloat)CGImage.Width / CurrentScale)
            : new CGSize((nfloat)CGImage.Width / CurrentScale, (nfloat)CGImage.Height / CurrentScale);

        public UIImage Scale(CGSize newSize) => Scale(newSize, 1);

        public UIImage Scale(CGSize newSize, nfloat scaleFactor)
        {
            UIGraphics.BeginImageContextWithOptions(newSize, false, scaleFactor);
            Draw(new CGRect(CGPoint.Empty, newSize));
            var scaled = UIGraphics.GetImageFromCurrentImageContext();
            UIGraphics.EndImageContext();
            return scaled;
        }

        // Upright into rect of the current UIGraphics context (normal blend, opaque).
        public void Draw(CGRect rect)
        {
            var context = UIGraphics.GetCurrentContext();
            if (context == null)
                return;
            using (var paint = new SKPaint())
                DrawUpright(context.canvas, CGContext.ToSK(rect), paint, context.Sampling);
        }

        void DrawUpright(SKCanvas canvas, SKRect dest, SKPaint paint, SKSamplingOptions sampling)
        {
            var bitmap = CGImage.Bitmap;
            int w = bitmap.Width, h = bitmap.Height;
            canvas.Save();
            canvas.Translate(dest.Left, dest.Top);
            canvas.Scale(dest.Width / (Turned ? h : w), dest.Height / (Turned ? w : h));
            switch (Orientation)
            {
                case UIImageOrientation.Down:
                case UIImageOrientation.DownMirrored:
                    canvas.Translate(w, h);
                    canvas.RotateDegrees(180);
                    break;
                case UIImageOrientation.Left:
                case UIImageOrientation.LeftMirrored:
                    canvas.Translate(0, w);
                    canvas.RotateDegrees(-90);
                    break;
                case UIImageOrientation.Right:
                case UIImageOrientation.RightMirrored:
                    canvas.Translate(h, 0);
                    canvas.RotateDegrees(90);
                    break;
            }
            if (Orientation >= UIImageOrientation.UpMirrored)
            {
                canvas.Translate(w, 0);
                canvas.Scale(-1, 1);
            }
            canvas.DrawBitmap(bitmap, new SKRect(0, 0, w, h), sampling, paint);
            canvas.Restore();
        }

        // The pixels as shown: a turned image is first drawn upright.
        SKBitmap UprightBitmap()
        {
            if (Orientation == UIImageOrientation.Up)
                return CGImage.Bitmap;
            var bitmap = CGImage.Bitmap;
            var upright = new SKBitmap(Turned ? bitmap.Height : bitmap.Width, Turned ? bitmap.Width : bitmap.Height);
            using (var canvas = new SKCanvas(upright))
            using (var paint = new SKPaint())
                DrawUpright(canvas, new SKRect(0, 0, upright.Width, upright.Height), paint, new SKSamplingOptions(SKFilterMode.Nearest));
            return upright;
        }

        /// <summary>
        /// Both formats get the pixels as shown: a turned image is redrawn upright, and no
        /// orientation tag is written. UIKit's PNG data keeps the stored pixels and drops the
        /// orientation, and its JPEG data keeps the stored pixels with the orientation in EXIF. A
        /// Right photo stored 400×300 encodes here as 300×400.
        /// </summary>
        NSData Encode(SKEncodedImageFormat format, int quality)
        {
            using (var data = UprightBitmap().Encode(format, quality))
                return data == null ? null : NSData.FromArray(data.ToArray());
        }

        public NSData AsPNG() => Encode(SKEncodedImageFormat.Png, 100);

        public NSData AsJPEG() => AsJPEG(1);

        public NSData AsJPEG(nfloat compressionQuality) =>
            Encode(SKEncodedImageFormat.Jpeg, (int)Math.Round(Math.Clamp((double)compressionQuality, 0, 1) * 100));
    }
}
