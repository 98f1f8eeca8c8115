/*
 * Static UIKit helpers for the iOS renderers. They show a plain alert, tint an image with a
 * colour, scale an image into a fixed canvas by aspect fill or aspect fit with an alignment, and
 * map Xamarin.Forms ImageSource types to a path string or a platform image handler. ResolveImage
 * picks an asset file-name suffix from screen dimensions. The drawing helpers open a bitmap
 * context of the target size, flip it to Core Graphics' bottom-up coordinates, draw, and read the
 * result back as a UIImage.
 */
using System;
using CoreGraphics;
using Foundation;
using BraraTor.UI;
using BraraTor.UI.Enums;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Support
{
    public class MiracleUtils
    {
        public static void ShowAlert(string title, string message)
        {

            // Shows a UIAlertView with one OK button and returns without waiting for it to be
            // dismissed.
            UIAlertView alert = new UIAlertView();
            alert.Title = title;
            alert.AddButton("OK");
            alert.Message = message;
            alert.Show();
        }

        public static UIImage GetColoredImage(UIImage image, UIColor color, nfloat alpha)
        {
            UIImage colorImage = null;
            UIGraphics.BeginImageContext(image.Size);
            using (var context = UIGraphics.GetCurrentContext())
            {
                // Flips the context vertically so the bottom-up CGImage drawing comes out upright.
                context.TranslateCTM(0, image.Size.Height);
                context.ScaleCTM(1.0f, -1.0f);
                System.Drawing.RectangleF rectangle = new System.Drawing.RectangleF(0, 0, (float)image.Size.Width, (float)image.Size.Height);
                context.SetBlendMode(CGBlendMode.Normal);
                context.DrawImage(rectangle, image.CGImage);
                // SourceAtop paints the fill only where the drawn image already has pixels.
                // Transparent areas stay clear, and opaque ones are tinted with the colour at the
                // given alpha.
                context.SetBlendMode(CGBlendMode.SourceAtop);
                context.SetAlpha(alpha);
                context.SetFillColor(color.CGColor);
                context.FillRect(rectangle);
                colorImage = UIGraphics.GetImageFromCurrentImageContext();
                UIGraphics.EndImageContext();
            }
            return colorImage;
        }

        public static UIImage GetAspectFillScaledImage(UIImage image, float newWidth, float newHeight, BraraTor.UI.Enums.Alignment _align)
        {
            UIImage scaledImage = null;

            float oldHeight = (float)image.Size.Height;
            float oldWidth = (float)image.Size.Width;

            float dyFactor = 0;
            // Left gives an offset of 0, which places the image at the starting edge. Center
            // divides the leftover space by 2. Any other value divides it by 1, which pushes the
            // image to the far edge.
            int alignmentFactor = _align == Alignment.Left ? 0 : ((_align == Alignment.Center) ? 2 : 1);
            bool newWidthSet = false;
            System.Drawing.SizeF newSize = new System.Drawing.SizeF(newWidth, newHeight);

            // When the canvas is proportionally taller than the image, the image is scaled to the
            // canvas height, and the extra width runs over and is shifted by dyFactor.
            if ((newHeight / newWidth) > (oldHeight / oldWidth))
            {
                float newWidthTemp = newHeight * oldWidth / oldHeight;
                dyFactor = alignmentFactor > 0 ? ((newWidth - newWidthTemp) / alignmentFactor) : alignmentFactor;
                newWidth = newWidthTemp;
                newWidthSet = true;
            }
            else
            {
                // Otherwise the image is scaled to the canvas width. For example, a 100x100 image
                // centered in a 200x100 canvas gives newHeight 200 and dyFactor (100-200)/2 = -50,
                // so rows 50 to 150 of the scaled image fill the canvas.
                float newHeightTemp = newWidth * oldHeight / oldWidth;
                dyFactor = alignmentFactor > 0 ? ((newHeight - newHeightTemp) / alignmentFactor) : alignmentFactor;
                newHeight = newHeightTemp;
            }

            UIGraphics.BeginImageContext(newSize);
            using (var context = UIGraphics.GetCurrentContext())
            {
                if (context == null)
                {
                    // When no context is available, the original image is returned unscaled.
                    scaledImage = image;
                }
                else
                {
                    // Interpolation is turned off, so scaling uses nearest-neighbour sampling.
                    context.InterpolationQuality = CGInterpolationQuality.None;
                    // Translating by the scaled height puts the top of the scaled image at the top
                    // of the canvas when the offset is 0, and any extra height runs off the
                    // bottom.
                    context.TranslateCTM(0, newHeight);
                    context.ScaleCTM(1.0f, -1.0f);
                    System.Drawing.RectangleF rectangle = newWidthSet ? new System.Drawing.RectangleF(dyFactor, 0, newWidth, newHeight) : new System.Drawing.RectangleF(0, -dyFactor, newWidth, newHeight);
                    context.DrawImage(rectangle, image.CGImage);
                    scaledImage = UIGraphics.GetImageFromCurrentImageContext();
                }
                UIGraphics.EndImageContext();
            }
            return scaledImage;
        }

        public static UIImage GetAspectFitScaledImage(UIImage image, float newWidth, float newHeight, BraraTor.UI.Enums.Alignment _align, Color barColor = default(Color))
        {
            UIImage scaledImage = null;

            float oldHeight = (float)image.Size.Height;
            float oldWidth = (float)image.Size.Width;

            float dyFactor = 0;
            int alignmentFactor = _align == Alignment.Left ? 0 : ((_align == Alignment.Center) ? 2 : 1);
            bool newWidthSet = false;
            System.Drawing.SizeF newSize = new System.Drawing.SizeF(newWidth, newHeight);

            // Aspect fit uses the opposite test. A canvas proportionally flatter than the image
            // scales the image to the canvas height and leaves bars at the sides. For example, a
            // 100x100 image centered in a 200x100 canvas gets width 100 and dyFactor (200-100)/2 =
            // 50, so it spans x 50 to 150.
            if ((newHeight / newWidth) < (oldHeight / oldWidth))
            {
                float newWidthTemp = newHeight * oldWidth / oldHeight;
                dyFactor = alignmentFactor > 0 ? ((newWidth - newWidthTemp) / alignmentFactor) : alignmentFactor;
                newWidth = newWidthTemp;
                newWidthSet = true;
            }
            else
            {
                // A proportionally taller canvas scales the image to the canvas width and leaves
                // bars above, below or both, depending on the alignment.
                float newHeightTemp = newWidth * oldHeight / oldWidth;
                dyFactor = alignmentFactor > 0 ? ((newHeight - newHeightTemp) / alignmentFactor) : alignmentFactor;
                newHeight = newHeightTemp;
            }

            UIGraphics.BeginImageContext(newSize);
            using (var context = UIGraphics.GetCurrentContext())
            {
                context.InterpolationQuality = CGInterpolationQuality.None;
                context.TranslateCTM(0, newHeight);
                context.ScaleCTM(1.0f, -1.0f);
                System.Drawing.RectangleF rectangle = newWidthSet ? new System.Drawing.RectangleF(dyFactor, 0, newWidth, newHeight) : new System.Drawing.RectangleF(0, -dyFactor, newWidth, newHeight);
                // Bars are painted only for a colour that is neither Default nor the struct's
                // default value. The rectangle is given in flipped coordinates so it covers the
                // whole canvas, and the image is drawn over it afterwards.
                if (barColor != Xamarin.Forms.Color.Default && barColor != default(Color)) { context.SetFillColor(barColor.ToCGColor()); context.FillRect(new CGRect(0, newHeight - newSize.Height, newSize.Width, newSize.Height)); }
                context.DrawImage(rectangle, image.CGImage);
                scaledImage = UIGraphics.GetImageFromCurrentImageContext();
                UIGraphics.EndImageContext();
            }
            return scaledImage;
        }

        public static string GetImagePath(ImageSource imageSource)
        {
            // Returns an empty string for a null source or any ImageSource type not listed. For a
            // StreamImageSource, the result is the ToString text of its Stream property.
            string imagePath = "";
            if (imageSource is UriImageSource)
            {
                imagePath = ((UriImageSource)imageSource).Uri.ToString();
            }
            else if (imageSource is FileImageSource)
            {
                imagePath = ((FileImageSource)imageSource).File;
            }
            else if (imageSource is StreamImageSource)
            {
                imagePath = ((StreamImageSource)imageSource).Stream.ToString();
            }
            return imagePath;
        }

        public static string ResolveImage(string fileName, int _width, int _height)
        {
            string image = fileName;
            // Each case accepts a value together with the multiples listed beside it, so all of
            // them choose the same suffix. For example, file name bg with height 1136 gives
            // bg-568h@2x~iphone.png.
            switch (_height)
            {
                case 480:
                case 2 * 480:
                    image += @"@2x~iphone.png";
                    break;
                case 568:
                case 2 * 568:
                    image += @"-568h@2x~iphone.png";
                    break;
                case 320:
                case 2 * 320:
                    // For a height of 320 or 640, the width decides, and only a width of 1136
                    // selects the -568h file.
                    if (_width == 2 * 568)
                    {
                        image += @"-568h@2x~iphone.png";
                    }
                    else
                    {
                        image += @"@2x~iphone.png";
                    }
                    break;
                case 512:
                case 2 * 512:
                case 4 * 512:
                    image += @"-Portrait@2x~ipad.png";
                    break;
                case 384:
                case 2 * 384:
                case 4 * 384:
                    image += @"-Landscape@2x~ipad.png";
                    break;
                default:
                    // Any other height gets the ~ipad names, with the landscape name when the
                    // width is greater than the height; 1920x1080 gives -Landscape@2x~ipad.png.
                    if (_width > _height)
                    {
                        image += @"-Landscape@2x~ipad.png";
                    }
                    else
                    {
                        image += @"-Portrait@2x~ipad.png";
                    }
                    break;
            }
            return image;
        }

        public static IImageSourceHandler GetHandler(ImageSource source)
        {
            // Returns null for a null source or a type not listed, so callers must handle the case
            // of having no handler.
            IImageSourceHandler returnValue = null;
            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }
            return returnValue;
        }
    }
}
