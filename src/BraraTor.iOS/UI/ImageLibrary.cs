/*
 * Resizes and merges image files into PNG or JPEG streams on iOS, and builds a UIImage from raw
 * bytes. Each file method runs inside an NSAutoreleasePool, disposes its intermediate UIImages,
 * and returns the encoded NSData as a Stream.
 */
using System;
using System.IO;
using CoreGraphics;
using Foundation;
using BraraTor.Logging;
using BraraTor.UI;
using BraraTor.UI.Utils;
using UIKit;
using Xamarin.Forms;

namespace BraraTor.iOS.UI
{
    class ImageLibrary : IImageLibrary
    {
        static Logger log = Logger.GetInstance("ImageLibrary iOS");

        /// <summary>
        /// This is the compression quality passed to AsJPEG, on UIKit's 0 to 1 scale; PNG output
        /// does not use it.
        /// </summary>
        private readonly nfloat JPEG_QUALITY = .93f;

        public Stream ResizeImage(string filePath, float width, float height, bool png = false)
        {
            using (new NSAutoreleasePool())
            {
                Size targetSize = new Size();
                UIImageOrientation orientation;

                using (UIImage imageToCompress = UIImage.FromFile(filePath))
                {
                    // For a source wider than it is tall, the requested width and height are
                    // swapped so the box follows the image's orientation. For example, a 4000x3000
                    // photo requested at 600x800 gets an 800x600 box.
                    if ((imageToCompress.Size.Width > imageToCompress.Size.Height) )
                    {
                        targetSize.Height = width;
                        targetSize.Width = height;
                    }
                    else
                    {
                        targetSize.Width = width;
                        targetSize.Height = height;
                    }
                    // The source size and that box go to GetAspectFitSize, and its result is the
                    // size the image is scaled to.
                    targetSize = new Size(imageToCompress.Size.Width, imageToCompress.Size.Height).GetAspectFitSize(targetSize);
                    using (UIImage newImage = imageToCompress.Scale(new CGSize((nfloat)targetSize.Width, (nfloat)targetSize.Height)))
                    {
                        NSData data = png ? newImage.AsPNG() : newImage.AsJPEG(JPEG_QUALITY);
                        return data.AsStream();
                    }
                }
            }
        }

        public Stream MergeImages(string imagePath1, string imagePath2, float width, float height, bool png = false)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    using (UIImage imageToCompress1 = UIImage.FromFile(imagePath1))
                    {
                        using (UIImage imageToCompress2 = UIImage.FromFile(imagePath2))
                        {

                            // Both images are stretched to the full width and height and drawn in
                            // order, so the second one is painted over the first.
                            UIGraphics.BeginImageContext(new CGSize(width, height));
                            imageToCompress1.Draw(new CGRect(0, 0, width, height));
                            imageToCompress2.Draw(new CGRect(0, 0, width, height));

                            using (UIImage imageNew = UIGraphics.GetImageFromCurrentImageContext())
                            {

                                // The context is ended as soon as the composed image is taken,
                                // before encoding.
                                UIGraphics.EndImageContext();
                                using (UIImageView imageViewNew = new UIImageView(new CGRect(0, 0, width, height)))
                                {
                                    imageViewNew.Image = imageNew;
                                    using (UIImage imageToSave = imageViewNew.Image)
                                    {
                                        NSData data = png ? imageToSave.AsPNG() : imageToSave.AsJPEG(JPEG_QUALITY);
                                        return data.AsStream();
                                    }
                                }

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised when UIImage.FromFile cannot load a path and
                // returns null, is logged and yields null instead of a stream.
                log.error("Error on photo merging", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null for null input and also when UIImage construction throws; in the second
        /// case the message is written to the console.
        /// </summary>
        public static UIImage ImageFromByteArray(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            UIImage image;
            try
            {
                image = new UIImage(NSData.FromArray(data));
            }
            catch (Exception e)
            {
                Console.WriteLine("Image load failed: " + e.Message);
                return null;
            }
            return image;
        }
    }
}
