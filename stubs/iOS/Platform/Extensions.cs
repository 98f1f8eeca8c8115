// Stand-in for Xamarin.Forms.Platform.iOS extensions (ColorExtensions, FontExtensions, RectangleExtensions, UIViewExtensions) and the image source handlers.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    public static partial class ColorExtensions
    {
        public static UIColor ToUIColor(this Color color)
        {
            return UIColor.FromRGBA((nfloat)color.R, (nfloat)color.G, (nfloat)color.B, (nfloat)color.A);
        }

        public static CGColor ToCGColor(this Color color) { return color.ToUIColor().CGColor; }
    }

    public static partial class FontExtensions
    {
        public static UIFont ToUIFont(this Font font)
        {
            var size = (nfloat)(font.UseNamedSize ? Device.GetNamedSize(font.NamedSize, typeof(Label)) : font.FontSize);
            if (font.FontFamily != null)
            {
                UIFont named = UIFont.FromName(font.FontFamily, size);
                if (named != null) return named;
            }
            // Bold is checked before Italic, so a font asking for both comes out bold only in this
            // stub, while Xamarin.Forms builds a bold italic system font from the combined traits.
            if (font.FontAttributes.HasFlag(FontAttributes.Bold)) return UIFont.BoldSystemFontOfSize(size);
            if (font.FontAttributes.HasFlag(FontAttributes.Italic)) return UIFont.ItalicSystemFontOfSize(size);
            return UIFont.SystemFontOfSize(size);
        }
    }

    public static partial class RectangleExtensions
    {
        public static Rectangle ToRectangle(this CGRect rect) { return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height); }
    }

    public static partial class UIViewExtensions
    {
        public static SizeRequest GetSizeRequest(this UIView self, double widthConstraint, double heightConstraint)
        {
            CGSize s = self.SizeThatFits(new CGSize(widthConstraint, heightConstraint));
            return new SizeRequest(new Size(s.Width, s.Height));
        }
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<UIImage> LoadImageAsync(ImageSource imagesource, CancellationToken cancelationToken = default(CancellationToken), float scale = 1f);
    }

    public sealed partial class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<UIImage> LoadImageAsync(ImageSource imagesource, CancellationToken cancelationToken = default(CancellationToken), float scale = 1f)
        {
            string file = (imagesource as FileImageSource)?.File;
            UIImage image = null;
            if (!string.IsNullOrEmpty(file)) image = File.Exists(file) ? UIImage.FromFile(file) : UIImage.FromBundle(file);
            return Task.FromResult(image);
        }
    }

    public sealed partial class ImageLoaderSourceHandler : IImageSourceHandler
    {
        static readonly HttpClient http = new HttpClient();

        public async Task<UIImage> LoadImageAsync(ImageSource imagesource, CancellationToken cancelationToken = default(CancellationToken), float scale = 1f)
        {
            Uri uri = (imagesource as UriImageSource)?.Uri;
            if (uri == null) return null;
            // A failed download makes this task fault here and no image cache is used, while
            // Xamarin.Forms reads through UriImageSource, which logs the error and yields a null
            // image.
            byte[] bytes = await http.GetByteArrayAsync(uri, cancelationToken).ConfigureAwait(false);
            return UIImage.LoadFromData(NSData.FromArray(bytes));
        }
    }

    public sealed partial class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<UIImage> LoadImageAsync(ImageSource imagesource, CancellationToken cancelationToken = default(CancellationToken), float scale = 1f)
        {
            var source = imagesource as StreamImageSource;
            if (source?.Stream == null) return null;
            using (Stream stream = await source.Stream(cancelationToken).ConfigureAwait(false))
            {
                if (stream == null) return null;
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return UIImage.LoadFromData(NSData.FromArray(buffer.ToArray()));
            }
        }

        internal static IImageSourceHandler For(ImageSource source)
        {
            if (source is FileImageSource) return new FileImageSourceHandler();
            if (source is UriImageSource) return new ImageLoaderSourceHandler();
            if (source is StreamImageSource) return new StreamImagesourceHandler();
            return null;
        }
    }
}
