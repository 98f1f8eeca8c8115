/*
 * Renders a MiracleButton as a native UIButton. When an element is attached it sets the button's
 * padding and its alignment, taken from the element's XAlign and YAlign. It also derives faded
 * title colours for the disabled and selected states. It subscribes to the element's
 * PerfomClickEvent so shared code can fire a tap on the native control, and CleanUp removes that
 * subscription when the element is replaced. When a background image source is set, LoadImage
 * finds a size-specific image and fits it to the element's current size. It then installs normal,
 * tinted and disabled variants. Property changes reload the image only when the element's size
 * differs from the last load.
 */
using System;
using System.ComponentModel;
using CoreGraphics;
using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls;
using BraraTor.iOS.UI.Support;

namespace BraraTor.iOS.UI.Renderers
{
	internal class MiracleButtonRenderer : ButtonRenderer
	{
		private BraraTor.UI.Controls.MiracleButton btn;
		private UIView view;
		private UIViewController viewController;
		/// <summary>
		/// Guards the one-time native setup for the attached element; CleanUp clears it so the next
		/// element is configured again.
		/// </summary>
		private Boolean bSet = false;

		/// <summary>
		/// Width and height of the last background-image load; starts at 0x0, so the first laid-out
		/// size always triggers a load.
		/// </summary>
		private Size lastSize;

		/// <summary>
		/// Start maps to Left, Center to Center and End to Right; any other value falls through to
		/// Fill.
		/// </summary>
		private UIControlContentHorizontalAlignment GetXAlignment(TextAlignment alignment){
			if (alignment == Xamarin.Forms.TextAlignment.Start) {
				return UIControlContentHorizontalAlignment.Left;
			} else 	if (alignment == Xamarin.Forms.TextAlignment.Center) {
				return UIControlContentHorizontalAlignment.Center;
			} else 	if (alignment == Xamarin.Forms.TextAlignment.End) {
				return UIControlContentHorizontalAlignment.Right;
			}
			return UIControlContentHorizontalAlignment.Fill;
		}

		/// <summary>
		/// Start maps to Top, Center to Center and End to Bottom; any other value falls through to
		/// Fill.
		/// </summary>
		private UIControlContentVerticalAlignment GetYAlignment(TextAlignment alignment){
			if (alignment == Xamarin.Forms.TextAlignment.Start) {
				return UIControlContentVerticalAlignment.Top;
			} else 	if (alignment == Xamarin.Forms.TextAlignment.Center) {
				return UIControlContentVerticalAlignment.Center;
			} else 	if (alignment == Xamarin.Forms.TextAlignment.End) {
				return UIControlContentVerticalAlignment.Bottom;
			}
			return UIControlContentVerticalAlignment.Fill;
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged (e);



			// Unsubscribes from the previous element first so its click event no longer reaches
			// this renderer.
			if (e.OldElement != null) {
				CleanUp ();
			}

			if (e.NewElement != null) {

                if (!bSet)
                {
                    bSet = true;
					
                    btn = e.NewElement as MiracleButton;
                    view = NativeView;
                    viewController = ViewController;


                    // Adds 2 points of padding above and below the title and 10 points left and
                    // right.
                    Control.ContentEdgeInsets = new UIEdgeInsets(2, 10, 2, 10);
                    Control.HorizontalAlignment = GetXAlignment (btn.XAlign);
                    Control.VerticalAlignment = GetYAlignment (btn.YAlign);

                    // The disabled title uses the normal colour at 50% alpha and the selected
                    // title uses 80%; if no normal colour exists, those states keep their
                    // defaults.
                    UIColor color = Control.TitleColor(UIControlState.Normal);
					if (color != null) {
						Control.SetTitleColor (color.ColorWithAlpha (0.5f), UIControlState.Disabled);
						Control.SetTitleColor (color.ColorWithAlpha (0.8f), UIControlState.Selected);
					}

                    bSet = true;
					btn.PerfomClickEvent += button_PerfomClickEvent;
                }
                // This sits outside the bSet guard, so the image is loaded on every element change
                // that has a source.
                if (btn.BackgroundImageSource != null)
                    LoadImage(btn.BackgroundImageSource);
            }
		}

		/// <summary>
		/// Simulates a tap by sending TouchUpInside, so every handler on the native control runs as
		/// it would for a real touch.
		/// </summary>
		private void button_PerfomClickEvent (object sender, EventArgs e)
		{
			if (Control != null)
				Control.SendActionForControlEvents (UIControlEvent.TouchUpInside);
		}

		private void CleanUp(){
			if (btn != null)
				btn.PerfomClickEvent -= button_PerfomClickEvent;
			btn = null;
			view = null;
			viewController = null;
            bSet = false;

        }
        /// <summary>
        /// Width and Height changes during layout arrive here; the image is rebuilt only when a
        /// source is set and the size differs from lastSize.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			base.OnElementPropertyChanged(sender, e);
            var newSize = new Size(btn.Width, btn.Height);
            if (btn.BackgroundImageSource != null && newSize != lastSize)
            {
                lastSize = newSize;
                LoadImage(btn.BackgroundImageSource);
            }
        }

        private void LoadImage (ImageSource source)
		{
            try
            {
                var newSize = new Size(btn.Width, btn.Height);
                // Forms reports -1 for a size that has not been laid out yet, so loading waits for
                // a later property change.
                if (newSize.Width == -1 || newSize.Height == -1)
                    return;


                // Temporary native objects created while building the images are released when
                // this block ends.
                using (new NSAutoreleasePool())
                {
					string path = MiracleUtils.GetImagePath (btn.BackgroundImageSource);

					// Lookup order: first a bundle image chosen by ResolveImage from the path
					// without ".png" plus the target size, then the bundle image at the raw path,
					// then a file at that path.
					UIImage img = UIImage.FromBundle (MiracleUtils.ResolveImage(path.Replace(".png",""), (int)newSize.Width, (int)newSize.Height));
					if (img == null) img = UIImage.FromBundle ((path));
					if (img == null) img = UIImage.FromFile ((path));

					if (img != null) {
						UIImage result = img;
						// A negative size other than -1 falls back to the native view's bounds.
						float height = (float)(newSize.Height < 0 ? view.Bounds.Height : newSize.Height);
						float width = (float)(newSize.Width < 0 ? view.Bounds.Width : newSize.Width);
						// The image is scaled only when both target sizes are positive and differ
						// from the image's own size. For example, a 200x50 image on a 100x40
						// button becomes 100x40, without keeping its aspect ratio.
						if (height > 0 && width > 0)
							if (img.Size.Height != height || img.Size.Width != width) {
								// The unscaled source is disposed once its scaled copy exists.
								using (img) {
									result = result.Scale (new CGSize (width, height), 0.0f);
								}
							}


						if (result != null) {
							using (result) {
								Control.ContentScaleFactor = 0.0f;
								Control.ImageView.ContentScaleFactor = 0.0f;
								// Selected and Highlighted share the darker black tint at alpha
								// 128; Disabled gets the lighter grey tint at alpha 64.
								using (UIImage disabledImage = MiracleUtils.GetColoredImage (result, UIColor.FromRGBA (0, 0, 0, 128), 0.5f)) {
									Control.SetBackgroundImage (disabledImage, UIControlState.Selected);
									Control.SetBackgroundImage (disabledImage, UIControlState.Highlighted);
								}
								using (UIImage highlightedImage = MiracleUtils.GetColoredImage (result, UIColor.FromRGBA (128, 128, 128, 64), 0.5f)) {
									Control.SetBackgroundImage (highlightedImage, UIControlState.Disabled);
								}

								Control.SetBackgroundImage (result, UIControlState.Normal);
							}
						}
					}
                }

            }
            catch (Exception e)
            {
                // A failure is only written to the console, and the button keeps whatever
                // background images it already had.
                Console.WriteLine("MiracleButtonRenderer.LoadImage : " + e.Message);
            }
        }
    }
}
