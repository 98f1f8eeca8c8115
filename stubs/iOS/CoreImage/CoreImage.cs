// Stand-ins for CoreImage's CIContext, CIImage and CILanczosScaleTransform (Xamarin.iOS), scaling with SkiaSharp.
using System;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace CoreImage
{
    public partial class CIImage : NSObject
    {
        internal SKBitmap bitmap;

        public static CIImage FromCGImage(CGImage image) => new CIImage { bitmap = image.Bitmap };

        public CGRect Extent => new CGRect(0, 0, bitmap.Width, bitmap.Height);
    }

    public partial class CIContext : NSObject
    {
        public static CIContext Create() => new CIContext();

        // fromRect is in Core Image's space: origin at the bottom left.
        public CGImage CreateCGImage(CIImage image, CGRect fromRect)
        {
            int w = (int)Math.Round((double)fromRect.Width), h = (int)Math.Round((double)fromRect.Height);
            var top = (float)(image.bitmap.Height - fromRect.Y - fromRect.Height);
            var result = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(image.bitmap, -(float)fromRect.X, -top);
            }
            return new CGImage(result);
        }
    }

    public partial class CILanczosScaleTransform : NSObject
    {
        public CIImage Image { get; set; }

        public float Scale { get; set; } = 1;

        public float AspectRatio { get; set; } = 1;

        // Scale applies to the height, Scale * AspectRatio to the width; a cubic resampler stands in for Lanczos.
        public CIImage OutputImage
        {
            get
            {
                var source = Image.bitmap;
                int w = Math.Max(1, (int)Math.Round(source.Width * Scale * AspectRatio));
                int h = Math.Max(1, (int)Math.Round(source.Height * Scale));
                var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
                return new CIImage { bitmap = source.Resize(info, new SKSamplingOptions(SKCubicResampler.CatmullRom)) };
            }
        }
    }
}
