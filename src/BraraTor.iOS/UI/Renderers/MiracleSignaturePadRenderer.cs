/*
 * Hosts a signature field on iOS: a white preview image sits above Sign and Clear buttons, backed
 * by a SignaturePad2 drawing view that is shown in a popup dialog only when Sign is tapped.
 * OnElementChanged builds the native views and gives the shared element delegates that read the
 * pad's image, points and blank state. SetSignature then reloads the stored points into the pad
 * and the saved image into the preview. Confirming the popup writes the pad's PNG through the file
 * system and passes the path back to the element. CleanUp runs when the element is replaced,
 * unhooking the button handlers and disposing the native views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using BraraTor.iOS.Data;
using BraraTor.iOS.UI.Renderers;
using BraraTor.iOS.UI.Renderers.Support.Utils;
using BraraTor.UI.Controls;
using BraraTor.UI.Controls.Custom.SignaturePad;
using SignaturePad2;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using static Xamarin.Forms.Application;
using SignaturePadView = BraraTor.UI.Controls.Custom.SignaturePad.SignaturePadView;

[assembly: ExportRenderer(typeof(MiracleSignaturePad), typeof(MiracleSignaturePadRenderer))]
namespace BraraTor.iOS.UI.Renderers
{
    /// <summary>
    /// Miracle Signature Pad iOS Renderer
    /// </summary>
    public class MiracleSignaturePadRenderer : ViewRenderer<MiracleSignaturePad, UIView>
    {
        #region Constants

        /// <summary>
        /// Height of the button strip along the bottom edge; Resize subtracts it from the preview
        /// height, so a 150-point control leaves 120 points for the preview.
        /// </summary>
        const float BUTTON_HEIGHT = 30;

        #endregion

        #region Fields
        /// <summary>
        /// Root container passed to SetNativeControl; it holds the preview and both buttons.
        /// </summary>
        UIView view;
        /// <summary>
        /// Drawing surface for the signature; it is not added to view here but handed to the popup
        /// dialog's container each time Sign is tapped.
        /// </summary>
        SignaturePad2.SignaturePadView signaturePad;
        FileSystem_iOS fileSystem = new FileSystem_iOS();
        UIButton btnSign;
        UIButton btnClear;
        UIImageView preview;
        /// <summary>
        /// A new dialog is created on each Sign tap; this field keeps only the latest one, which
        /// CleanUp disposes.
        /// </summary>
        Dialog signatureDialog;
        /// <summary>
        /// Topmost ancestor view, found on the first popup and reused afterwards as the dialog's
        /// host.
        /// </summary>
        UIView pageView = null;

        /// <summary>
        /// Cached strokes built from Element.DrawPoints by SetSignature; they are replayed into the
        /// pad whenever the popup opens, and Clear resets them.
        /// </summary>
        CGPoint[] points = null;
        #endregion

        #region Events
        public MiracleSignaturePadRenderer()
        { }
        protected override void OnElementChanged(ElementChangedEventArgs<MiracleSignaturePad> e)
        {
            // Release the previous element's views and handlers before building new ones, so old
            // buttons stop calling into this renderer.
            if (e.OldElement != null)
            {
                CleanUp();
            }

            if (e.NewElement != null)
            {
                // CleanUp nulls fileSystem, so a renderer reused for a new element needs it
                // recreated here.
                if (fileSystem == null) fileSystem = new FileSystem_iOS();
                signaturePad = new SignaturePad2.SignaturePadView();
                // Gives the element four delegates: image export by format (JPEG, otherwise PNG),
                // reading the pad's points as DrawPoints, loading DrawPoints back as CGPoints, and
                // the pad's blank state. Each reads the signaturePad field at call time, so it
                // uses whichever pad is current.
                Element.SetInternals(x =>
                {
                    if (x == ImageFormatType.Jpeg) { return signaturePad.GetImage(true, true).AsJPEG().AsStream(); }
                    return signaturePad.GetImage(true, true).AsPNG().AsStream();
                }, () => signaturePad.Points.Select(x => new DrawPoint((float)x.X, (float)x.Y)),
                x => signaturePad.LoadPoints(x.Select(y => new CGPoint(y.X, y.Y)).ToArray()),
                () => signaturePad.IsBlank);

                view = new UIView();

                btnSign = new UIButton();
                btnClear = new UIButton();
                btnSign.SetTitle("Sign", UIControlState.Normal);
                btnClear.SetTitle("Clear", UIControlState.Normal);
                // Button enablement is taken from the element's IsEnabled once, at creation.
                btnSign.Enabled = e.NewElement.IsEnabled;
                btnClear.Enabled = e.NewElement.IsEnabled;
                btnSign.SetTitleColor(UIColor.Black, UIControlState.Normal);
                btnClear.SetTitleColor(UIColor.Black, UIControlState.Normal);

                // The preview shows the saved signature image, scaled to fit without distortion on
                // a white background.
                preview = new UIImageView();
                preview.BackgroundColor = Color.White.ToUIColor();
                preview.ContentMode = UIViewContentMode.ScaleAspectFit;

                btnSign.TouchUpInside += btnSign_TouchUpInside;

                btnClear.TouchUpInside += btnClear_TouchUpInside;

                view.AddSubview(preview);
                view.AddSubview(btnSign);
                view.AddSubview(btnClear);

                // The container becomes Control, which Resize reads, so it has to be set before
                // Resize runs.
                SetNativeControl(view);

                Resize();

                // Loads any signature the element already holds into the pad and the preview.
                SetSignature();
            }

            base.OnElementChanged(e);
        }

        /// <summary>
        /// Unhooks the button handlers first, then disposes each native object and nulls its field;
        /// points and fileSystem are reset too, so OnElementChanged starts from an empty state.
        /// </summary>
        private void CleanUp()
        {
            if (btnSign != null) btnSign.TouchUpInside -= btnSign_TouchUpInside;
            if (btnClear != null) btnClear.TouchUpInside -= btnClear_TouchUpInside;

            if (signaturePad != null)
            {
                signaturePad.Dispose();
                signaturePad = null;
            }
            if (btnSign != null)
            {
                btnSign.Dispose();
                btnSign = null;
            }
            if (btnClear != null)
            {
                btnClear.Dispose();
                btnClear = null;
            }
            if (preview != null)
            {
                preview.Dispose();
                preview = null;
            }
            if (signatureDialog != null)
            {
                signatureDialog.Dispose();
                signatureDialog = null;
            }
            if (view != null)
            {
                view.Dispose();
                view = null;
            }
            pageView = null;
            points = null;
            fileSystem = null;
        }

        private IEnumerable<DrawPoint> GetPoints()
        {
            return signaturePad.Points.Select(x => new DrawPoint((float)x.X, (float)x.Y));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sign Button Pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnSign_TouchUpInside(object sender, EventArgs e)
        {
            // This callback runs only after the user confirms in the popup, and it saves nothing
            // when the pad is blank.
            ShowSignaturePopup(() =>
            {
                if (Element.IsBlank) return;
                // Asks the element for a file name keyed by its ID; SuggestedFileName is then read
                // as the target path.
                Element.GenerateImageFileName(Element.ID);

                // The autorelease pool drains the native image and data objects created inside it
                // when the block ends.
                using (new NSAutoreleasePool())
                {
                    // The fill color is set before capture so the exported image uses it.
                    signaturePad.FillColor = UIColor.White;

                    //Always remember to set the image options properly
                    using (var capturedSignature = signaturePad.GetImage(true, true))
                    {
                        // The pad is cleared right after capture; from here on, the saved file
                        // holds the signature rather than the pad.
                        signaturePad.Clear();

                        using (Stream dataStream = capturedSignature.AsPNG().AsStream())
                        {
                            string path = Element.SuggestedFileName;
                            // The same relative name is written here, then resolved to a full path
                            // by GetFilePath, and both names are handed to SetNewSignature.
                            using (var fs = fileSystem.OpenWrite(path, false))
                            {
                                dataStream.CopyTo(fs);

                                dataStream.Flush();
                            }

                            Element.SetNewSignature(path, fileSystem.GetFilePath(path, false, true));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Clear Button Pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnClear_TouchUpInside(object sender, EventArgs e)
        {
            // Clears each copy of the signature: the preview image, pad strokes, cached points and
            // the element's Signature. If that raises a Signature change, SetSignature takes its
            // null branch and only blanks the preview.
            preview.Image = null;
            signaturePad.Clear();
            points = null;
            Element.Signature = null;
        }


        /// <summary>
        /// Loads the Signature Image from FilePath
        /// </summary>
        private void LoadBitmapFromFile()
        {
            try
            {
                // Signature.FilePath holds the relative name stored at save time, and it is
                // resolved with the same GetFilePath arguments used then.
                var fullPath = fileSystem.GetFilePath(
                    Element.Signature.FilePath, false, true);

                // A missing file leaves the current preview image as it was.
                if (System.IO.File.Exists(fullPath))
                {
                    using (var image = UIImage.FromFile(fullPath))
                    {
                        preview.Image = image;
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are only written to the console, and the preview keeps its previous
                // image.
                System.Console.WriteLine("Error loading back Signature Image: " + exc.Message);
            }
        }

        /// <summary>
        /// Shows the Signature Popup
        /// </summary>
        /// <param name="onOk">Method to be called when Image has been Created from the SignaturePad</param>
        void ShowSignaturePopup(Action onOk)
        {
            // Element is read once so all the styling below applies to one element; nothing
            // happens if it or the pad is null, for example after CleanUp.
            var elm = Element;

            if (elm != null && signaturePad != null)
            {
                // Each style is copied only when set (non-blank text, non-default color, positive
                // width), so unset values keep the pad's own defaults.
                if (!string.IsNullOrWhiteSpace(elm.CaptionText))
                    this.signaturePad.Caption.Text = elm.CaptionText;

                if (elm.CaptionTextColor != Color.Default)
                    this.signaturePad.Caption.TextColor = elm.CaptionTextColor.ToUIColor();

                if (!string.IsNullOrWhiteSpace(elm.ClearText))
                    this.signaturePad.ClearLabel.SetTitle(elm.ClearText, UIControlState.Normal);

                if (elm.ClearTextColor != Color.Default)
                    this.signaturePad.ClearLabel.SetTitleColor(elm.ClearTextColor.ToUIColor(), UIControlState.Normal);

                // The clear label is always clipped and set to a 13-point font, whatever the
                // element's settings.
                this.signaturePad.ClearLabel.LineBreakMode = UILineBreakMode.Clip;
                this.signaturePad.ClearLabel.Font = this.signaturePad.ClearLabel.Font.WithSize(13);

                if (elm.PromptTextColor != Color.Default)
                    this.signaturePad.SignaturePrompt.TextColor = elm.PromptTextColor.ToUIColor();

                if (elm.SignatureLineColor != Color.Default)
                    this.signaturePad.SignatureLineColor = elm.SignatureLineColor.ToUIColor();

                if (elm.StrokeColor != Color.Default)
                    this.signaturePad.StrokeColor = elm.StrokeColor.ToUIColor();

                if (elm.StrokeWidth > 0)
                    this.signaturePad.StrokeWidth = elm.StrokeWidth;

                // The dialog wraps the shared pad. Its first action closes the dialog and runs
                // onOk; the second closes it and clears the pad without saving.
                signatureDialog = new Dialog("Sign");

                signatureDialog.PopupView = new SignaturePadContainer(this.signaturePad, new Action(() =>
                {
                    signatureDialog.removeAnimate();
                    onOk.Invoke();
                }), new Action(() =>
                {
                    signatureDialog.removeAnimate();
                    this.signaturePad.Clear();
                }), false, this.signaturePad.StrokeColor);

                //findPageView
                if (pageView == null)
                {
                    // Walks up from this renderer's view to the topmost ancestor so the dialog is
                    // hosted above the whole hierarchy; this needs the renderer to be attached to
                    // a view hierarchy on the first tap.
                    pageView = this.Superview;

                    while (pageView.Superview != null)
                    {
                        pageView = pageView.Superview;
                    }
                }

                //endEditing
                pageView.EndEditing(true);

                //showInView
                signatureDialog.showInView(pageView, true);

                // The prompt text is applied after the dialog is shown, unlike the other styling.
                if (!string.IsNullOrWhiteSpace(elm.PromptText))
                    this.signaturePad.SignaturePrompt.Text = elm.PromptText;

                // Replays the cached strokes so a saved signature reappears for editing; without a
                // cache, the pad keeps whatever it already holds.
                if (points != null)
                {
                    this.signaturePad.Clear();
                    this.signaturePad.LoadPoints(points);
                }
            }
        }

        /// <summary>
        /// Sets the Signature to the Signature Pad View
        /// </summary>
        void SetSignature()
        {
            // With a signature present, rebuild the cached points and reload the image; otherwise
            // only the preview is blanked and points keeps its old value.
            if (Element != null && Element.Signature != null && signaturePad != null)
            {
                // Points are cached even when there are none or one, but the live pad is loaded
                // below only from two upward. A single point is therefore still replayed later
                // when the popup opens.
                points = Element.DrawPoints.Select(y => new CGPoint(y.X, y.Y)).ToArray();

                //Set User Signature To Sign Pop Up Control
                if (Element.DrawPoints.Count > 1)
                {
                    this.signaturePad.Clear();
                    this.signaturePad.LoadPoints(points);
                }
                LoadBitmapFromFile();
            }
            else if (preview != null)
            {
                preview.Image = null;
            }
        }

        /// <summary>
        /// Resize
        /// </summary>
        void Resize()
        {
            //check if changed frame of element
            if (Control.Frame.Height != Element.Height || Control.Frame.Width != Element.Width)
            {
                //check minimum size
                float width = (float)Math.Max(Element.Width, 200);
                // Enforces a minimum of 200 by 150: an element still unlaid-out at -1 by -1 gets a
                // 200 by 150 frame. The clamped size is pushed back as WidthRequest and
                // HeightRequest so layout adopts it.
                float height = (float)Math.Max(Element.Height, 150);

                Control.Frame = new CGRect(0, 0, width, height);

                // Requests are written only when they differ, avoiding a property change for an
                // unchanged value.
                if (Element.WidthRequest != width)
                    Element.WidthRequest = width;

                if (Element.HeightRequest != height)
                    Element.HeightRequest = height;

                Control.Frame = new CGRect(0, 0, width, height);

                //set visibility and size for buttons
                preview.Frame = new CGRect(0, 0, width, height - (BUTTON_HEIGHT));
                // The buttons split the bottom strip into halves: at 200 by 150, Sign spans x
                // 0–100 and Clear spans x 100–200, both starting at y 120.
                btnSign.Frame = new CGRect(0, height - (BUTTON_HEIGHT), width / 2.0, BUTTON_HEIGHT);
                btnClear.Frame = new CGRect(width / 2, height - (BUTTON_HEIGHT), width / 2.0, BUTTON_HEIGHT);
            }
        }



        /// <summary>
        /// A Signature change reloads the stored signature, and each pad style property is copied
        /// onto the pad directly, without the default-value checks used when the popup opens.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes that arrive before the native control exists, or after the element is gone,
            // are ignored.
            if (Element == null || Control == null)
                return;

            var elm = Element;

            if (e.PropertyName == BraraTor.UI.Controls.MiracleSignaturePad.SignatureProperty.PropertyName)
                SetSignature();
            else if (e.PropertyName == SignaturePadView.CaptionTextProperty.PropertyName)
                signaturePad.Caption.Text = elm.CaptionText;
            else if (e.PropertyName == SignaturePadView.CaptionTextColorProperty.PropertyName)
                signaturePad.Caption.TextColor = elm.CaptionTextColor.ToUIColor();
            else if (e.PropertyName == SignaturePadView.ClearTextProperty.PropertyName)
                signaturePad.ClearLabel.SetTitle(elm.ClearText, UIControlState.Normal);
            else if (e.PropertyName == SignaturePadView.ClearTextColorProperty.PropertyName)
                signaturePad.ClearLabel.SetTitleColor(
                    elm.ClearTextColor.ToUIColor(),
                    UIControlState.Normal);
            else if (e.PropertyName == SignaturePadView.PromptTextProperty.PropertyName)
                signaturePad.SignaturePrompt.Text = elm.PromptText;
            else if (e.PropertyName == SignaturePadView.PromptTextColorProperty.PropertyName)
                signaturePad.SignaturePrompt.TextColor = elm.PromptTextColor.ToUIColor();
            else if (e.PropertyName == SignaturePadView.SignatureLineColorProperty.PropertyName)
                signaturePad.SignatureLineColor = elm.SignatureLineColor.ToUIColor();
            else if (e.PropertyName == SignaturePadView.StrokeColorProperty.PropertyName)
                signaturePad.StrokeColor = elm.StrokeColor.ToUIColor();
            else if (e.PropertyName == SignaturePadView.StrokeWidthProperty.PropertyName)
                signaturePad.StrokeWidth = elm.StrokeWidth;
            else if (e.PropertyName == BraraTor.UI.Controls.MiracleSignaturePad.SignatureProperty.PropertyName)
                SetSignature();

            // This runs after every property change, whatever its name, so the pad background and
            // the layout are reapplied each time.
            signaturePad.BackgroundColor = UIColor.White;
            Resize();
        }
        #endregion
    }
}
