/*
 * Renders a MiracleImage on iOS. For clickable images it adds a darkened highlighted image and
 * highlights it while a touch is held. The first time a native image exists and the element has a
 * positive size, it shrinks the image on a background task to at most twice the element's size.
 * Before handling a property change, it checks that the element's FilePath can be loaded from
 * disk. If that check fails, the renderer marks itself dirty and ignores every later property
 * change, including the base handling, until the element is replaced.
 */
using System;
using BraraTor.UI.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using UIKit;
using Foundation;
using CoreGraphics;
using BraraTor.iOS.UI.Support;
using System.Drawing;
using System.Threading.Tasks;
using XLabs.Ioc;
using BraraTor.Data;

namespace BraraTor.iOS.UI.Renderers
{
	internal class MiracleImageRenderer : ImageRenderer
	{
		/// <summary>
		/// The attached element as a MiracleImage; null while no element is attached.
		/// </summary>
		private BraraTor.UI.Controls.MiracleImage img;

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
			{
				img = null;
				// Resets both flags so a new element gets a fresh file check and a fresh one-time
				// resize.
				isImgDirty = isImgSet = false;
			}
			if (e.NewElement != null)
			{
				// This is a direct cast, so an element that is not a MiracleImage throws here.
				img = (BraraTor.UI.Controls.MiracleImage)e.NewElement;
				UpdateImage();
			}
		}

        /// <summary>
        /// Set once the element's FilePath cannot be loaded. From then on, OnElementPropertyChanged
        /// does nothing at all.
        /// </summary>
        private bool isImgDirty = false;
        /// <summary>
        /// Set once the one-time resize has started, so it never repeats for the same element.
        /// </summary>
        private bool isImgSet = false;
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            // While the renderer is not dirty, every property change loads the file from disk
            // through the resolved IFileSystem and then disposes the image. Only the loadability
            // result is kept.
            if (!isImgDirty && Element is BraraTor.UI.Controls.MiracleImage
                && !string.IsNullOrEmpty(((BraraTor.UI.Controls.MiracleImage)Element).FilePath))
            {
                try
                {
                    string filePath = ((BraraTor.UI.Controls.MiracleImage)Element).FilePath;
                    var fileSystem = Resolver.Resolve<IFileSystem>();
                    filePath = fileSystem.GetFilePath(filePath, false, true);
                    UIImage image = UIImage.FromFile(filePath);
                    if (image == null)
                    {
                        isImgDirty = true;
                    }
                    if (image != null) image.Dispose();
                    image = null;
                } catch (Exception )
                {
                    // Any exception, whether from resolving the service, mapping the path or
                    // loading the file, counts as an unloadable file.
                    isImgDirty = true;
                }
            }

            if (!isImgDirty)
            {
                base.OnElementPropertyChanged(sender, e);
                if (e.PropertyName == Xamarin.Forms.Image.SourceProperty.PropertyName)
                {
                    UpdateImage();
                }
                // For example, an element 100x50 in size allows the image to be at most 200x100.
                if (!isImgSet && Control != null && Control.Image != null && img != null && img.Width > 0 && img.Height > 0)
                {
                    isImgSet = true;
                    MaxResizeImageAndSet(Control.Image, (float)img.Width * 2, (float)img.Height * 2);
                }
            }
        }

		/// <summary>
		/// A touch highlights the image only if the element is clickable; moving, ending or
		/// cancelling the touch clears the highlight.
		/// </summary>
		public override void TouchesBegan(NSSet touches, UIEvent evt)
		{
			base.TouchesBegan(touches, evt);
			if (Control != null)
                Control.Highlighted = img != null && img.IsClickable;
		}

		public override void TouchesEnded(NSSet touches, UIEvent evt)
		{
			base.TouchesEnded(touches, evt);
			if (Control != null)
				Control.Highlighted = false;
		}

		public override void TouchesMoved(NSSet touches, UIEvent evt)
		{
			base.TouchesMoved(touches, evt);
			if (Control != null)
				Control.Highlighted = false;
		}

		public override void TouchesCancelled(NSSet touches, UIEvent evt)
		{
			base.TouchesCancelled(touches, evt);
			if (Control != null)
				Control.Highlighted = false;
		}

		/// <summary>
		/// The highlighted image is built only when a native image exists and the element is
		/// clickable; otherwise HighlightedImage is left as it is.
		/// </summary>
		private void UpdateImage()
		{
            if (Control != null && Control.Image != null && Element != null)
            {
                if ((Element as MiracleImage).IsClickable)
                {
                    using (new NSAutoreleasePool())
                    {
                        UIImage coloredImage = MiracleUtils.GetColoredImage(Control.Image, UIColor.FromRGBA(0, 0, 0, 128), 0.5f);
                        Control.HighlightedImage = coloredImage;
                        coloredImage.Dispose();
                    }

                }
            }
        }

        /// <summary>
        /// Factor = min(maxWidth/w, maxHeight/h); for an 800x400 image with limits 200x100 the
        /// factor is 0.25, giving 200x100. A factor above 1 returns the source unchanged and leaves
        /// Control.Image alone. Drawing happens off the main thread, and the native image is
        /// replaced on the main thread.
        /// </summary>
        public async Task<UIImage> MaxResizeImageAndSet(UIImage sourceImage, float maxWidth, float maxHeight)
		{
			return await Task.Factory.StartNew (() => {
                UIImage resultImage;
                var sourceSize = sourceImage.Size;
                var maxResizeFactor = Math.Min(maxWidth / sourceSize.Width, maxHeight / sourceSize.Height);
                if (maxResizeFactor > 1)
                {
                    return sourceImage;
                }
                var width = (float)(maxResizeFactor * sourceSize.Width);
                var height = (float)(maxResizeFactor * sourceSize.Height);
                
                // BeginImageContext uses a scale of 1.0, so the result has as many pixels as
                // points.
                UIGraphics.BeginImageContext(new SizeF(width, height));
                sourceImage.Draw(new RectangleF(0, 0, width, height));
                resultImage = UIGraphics.GetImageFromCurrentImageContext();
                UIGraphics.EndImageContext();
                if (Control != null)
                {
                    Control.BeginInvokeOnMainThread(() =>
                    {
                        // Control is checked again because the renderer may lose its control
                        // between scheduling and running this block.
                        if (Control != null)
                        {
                            Control.Image = null;
                            Control.Image = resultImage;
                        }
                    });
                }
                return resultImage;
            });
		}
		
	}
}
