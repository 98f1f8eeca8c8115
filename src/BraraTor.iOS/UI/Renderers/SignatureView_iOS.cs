/*
 * SignaturePadContainer is a view controller that hosts a signature pad with Save and Cancel
 * buttons, which call actions supplied by the caller. When asked, it also shows a colour picker
 * button and a Clear button. ViewDidLoad builds the subviews through Setup, and Resize lays them
 * out on every layout pass. ViewDidAppear can load an image from SignaturePadBackgroundImagePath,
 * shrink it to fit the pad and use it as the pad's background. It then switches Resize to a layout
 * that keeps the pad's aspect ratio. The dontReload flag stops the background from loading again
 * right after the colour picker was used.
 */
using System;
using System.IO;
using Foundation;
using SignaturePad2;
using UIKit;
using CoreGraphics;
using BraraTor.UI.Controls;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls.Custom.SignaturePad;
using BraraTor.iOS.UI.Renderers.Support.SignaturePad;
using XLabs.Ioc;
using BraraTor.Data;
using BraraTor.iOS.Data;

namespace BraraTor.iOS.UI.Renderers
{
    internal class SignaturePadContainer : UIViewController
    {
        /// <summary>
        /// Shared by all instances; each instance takes the next value in ViewDidLoad as
        /// currentCount, which is used only in the memory-warning log line.
        /// </summary>
        private static int count = 1;
        /// <summary>
        /// Used both as the height of each button and as vertical spacing in Resize.
        /// </summary>
        private const float BUTTON_HEIGHT = 30.0f;
        private SignaturePad2.SignaturePadView signaturePad;
        private bool setup = false;
        private int currentCount = 0;
        private Action onSave, onCancel;
        private UIButton btnSave, btnCancel, btnClear;
        private UIButton btnColorPicker;

        /// <summary>
        /// Resolved to a file in ViewDidAppear; null or empty means a plain pad with no background.
        /// </summary>
        public String SignaturePadBackgroundImagePath { get; set; }

        private UIColor strokeColor;

        /// <summary>
        /// The setter pushes the colour to the pad and to the picker button's swatch whenever they
        /// exist, so it can be set before or after Setup.
        /// </summary>
        public UIColor StrokeColor
        {
            get
            {
                return strokeColor;
            }
            set
            {
                strokeColor = value;
                if (signaturePad != null)
                    signaturePad.StrokeColor = strokeColor;
                if (btnColorPicker != null)
                    btnColorPicker.BackgroundColor = strokeColor;
            }
        }

        /// <summary>
        /// The margin Resize leaves around the pad and buttons (5 by default); a change takes
        /// effect on the next layout pass.
        /// </summary>
        public float BorderInsets
        {
            get
            {
                return borderInsets;
            }
            set
            {
                borderInsets = value;
            }
        }

        private bool showColorPicker = false;
        /// <summary>
        /// Becomes true once a background image has been applied, after which Resize keeps the
        /// pad's aspect ratio instead of filling the area.
        /// </summary>
        public bool isCustomSignaturePad = false;
        /// <summary>
        /// Set when the picker opens so the next ViewDidAppear skips reloading the background
        /// image; ViewDidAppear clears it again.
        /// </summary>
        private bool dontReload = false;

        /// <summary>
        /// The first frame seen in a layout pass; ViewDidAppear restores it.
        /// </summary>
        private CGRect origFrame = CGRect.Empty;
        private float borderInsets = 5f;

        public SignaturePadContainer(SignaturePad2.SignaturePadView pad, Action onSave, Action onCancel, bool showColorPicker = false, UIColor defaultColor = null)
        {
            signaturePad = pad;
            this.onSave = onSave;
            this.onCancel = onCancel;
            this.showColorPicker = showColorPicker;
            // A null default colour falls back to black; at this point only the pad receives it,
            // because the picker button does not exist yet.
            StrokeColor = defaultColor == null ? UIColor.Black : defaultColor;
        }

        public override void ViewDidLoad()
        {
            // Setup runs before base.ViewDidLoad; it reads View, then adds the pad and buttons to
            // it.
            Setup();
            currentCount = count++;
            base.ViewDidLoad();
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();

            // The frame is captured only once, on the first layout pass.
            if (origFrame == CGRect.Empty)
                origFrame = this.View.Frame;

            Resize();
        }

        public void Setup()
        {
            signaturePad.SignaturePrompt.Text = "";

            btnSave = new UIButton();
            btnCancel = new UIButton();
            btnClear = new UIButton();

            btnSave.SetTitleColor(UIColor.Black, UIControlState.Normal);
            btnCancel.SetTitleColor(UIColor.Black, UIControlState.Normal);
            btnClear.SetTitleColor(UIColor.Black, UIControlState.Normal);

            btnSave.SetTitle("Save", UIControlState.Normal);
            btnCancel.SetTitle("Cancel", UIControlState.Normal);
            btnClear.SetTitle("Clear", UIControlState.Normal);

            // The Clear button is always created, but it is added to the view and given a frame
            // only when the picker is shown.
            btnClear.BackgroundColor = UIColor.LightGray;

            if (showColorPicker)
            {
                btnColorPicker = new UIButton();
                btnColorPicker.SetTitle("Pick Color", UIControlState.Normal);
                btnColorPicker.TitleShadowOffset = new CoreGraphics.CGSize(0.5, 0.5);
                btnColorPicker.SetTitleShadowColor(UIColor.White, UIControlState.Normal);
                btnColorPicker.SetTitleColor(UIColor.Black, UIControlState.Normal);
                btnColorPicker.BackgroundColor = StrokeColor;

                signaturePad.StrokeColor = StrokeColor;
                // Waits for the picker to close, then assigns the chosen colour through
                // StrokeColor so the pad and the swatch both update.
                btnColorPicker.TouchUpInside += async delegate (object sender, EventArgs args) {
                    dontReload = true;
                    UIColor color = await AdvancedColorPicker.ColorPickerViewController.PresentAsync(this, "Pick a color!", this.StrokeColor);
                    StrokeColor = color;
                };
                this.View.AddSubviews(btnColorPicker, btnClear);
            }

            btnSave.TouchUpInside += delegate (object sender, EventArgs args) {
                onSave();
            };
            btnCancel.TouchUpInside += delegate (object sender, EventArgs args) {
                onCancel();
            };
            btnClear.TouchUpInside += delegate (object sender, EventArgs args) {
                signaturePad.Clear();
            };

            this.View.AddSubviews(signaturePad, btnSave, btnCancel);

            setup = true;
        }

        /// <summary>
        /// Example: a 320x480 view with 5-point insets and no picker gives width 310, height 470,
        /// padHeight 470-30-0-40=400. Save sits at (5,430,155,30), Cancel at (160,430,155,30) and
        /// the pad at (5,5,310,400). With the picker, padHeight is 370, Save and Cancel sit at
        /// y=440, and the picker and Clear sit 40 points higher at y=400.
        /// </summary>
        public void Resize()
        {
            // Does nothing until Setup has created the controls.
            if (setup)
            {
                float marginLeft = borderInsets;
                float marginTop = borderInsets;
                float buttonHeight = showColorPicker ? BUTTON_HEIGHT : 0;
                float width = (float)(this.View.Frame.Width - borderInsets * 2);
                float height = (float)(this.View.Frame.Height - borderInsets * 2);
                float buttonWidth = width / 2;
                float padWidth = width;
                float padHeight = height - BUTTON_HEIGHT - buttonHeight - 40;
                float saveX = marginLeft + (padWidth / 4) - (buttonWidth / 2);
                float cancelX = marginLeft + padWidth * 3 / 4 - buttonWidth / 2;
                float buttonY = showColorPicker ? height - BUTTON_HEIGHT : marginTop + padHeight + buttonHeight + 25;
                float clearButtonY = showColorPicker ? height - BUTTON_HEIGHT : marginTop + padHeight + buttonHeight + 25;

                btnSave.Frame = new CoreGraphics.CGRect(saveX, buttonY, buttonWidth, BUTTON_HEIGHT);
                btnCancel.Frame = new CoreGraphics.CGRect(cancelX, clearButtonY, buttonWidth, BUTTON_HEIGHT);
                if (showColorPicker)
                {
                    btnColorPicker.Frame = new CoreGraphics.CGRect(saveX, buttonY - BUTTON_HEIGHT - 10, buttonWidth, buttonHeight);
                    btnClear.Frame = new CoreGraphics.CGRect(cancelX, clearButtonY - BUTTON_HEIGHT - 10, buttonWidth, buttonHeight);

                }

                if (!isCustomSignaturePad)
                    signaturePad.Frame = new CoreGraphics.CGRect(marginLeft, marginTop, padWidth, padHeight);
                else
                {
                    // Only the longer side is clamped and the aspect ratio is kept. A 200x500 pad
                    // with padHeight 400 becomes 160x400, while a 300x200 pad with padWidth 310
                    // stays 300x200. The pad is centred across the whole view width and vertically
                    // within padHeight, measured from 0.
                    CGRect frame = signaturePad.Frame;
                    float newPadHeight = 0;
                    float newPadWidth = 0;
                    if (frame.Height > frame.Width)
                    {
                        float aspectRatio = (float)frame.Width / (float)frame.Height;
                        newPadHeight = (float)Math.Min(frame.Height, padHeight);
                        newPadWidth = newPadHeight * aspectRatio;
                    }
                    else
                    {
                        float aspectRatio = (float)frame.Height / (float)frame.Width;
                        newPadWidth = (float)Math.Min(frame.Width, padWidth);
                        newPadHeight = newPadWidth * aspectRatio;
                    }
                    frame.Width = newPadWidth;
                    frame.Height = newPadHeight;
                    frame.X = (this.View.Frame.Width - frame.Width) / 2;
                    frame.Y = (padHeight - frame.Height) / 2;
                    signaturePad.Frame = frame;
                }
            }
        }

        /// <summary>
        /// Uses the same factor as the image renderer: the smaller of the two limit-to-size ratios.
        /// An image with a factor above 1 is returned as it is. Drawing happens in a context with a
        /// scale of 1.0, and any failure returns null.
        /// </summary>
        public UIImage MaxResizeImage(UIImage sourceImage, float maxWidth, float maxHeight)
        {
            UIImage resultImage;
            try
            {
                var sourceSize = sourceImage.Size;
                var maxResizeFactor = Math.Min(maxWidth / sourceSize.Width, maxHeight / sourceSize.Height);
                if (maxResizeFactor > 1)
                {
                    return sourceImage;
                }
                var width = maxResizeFactor * sourceSize.Width;
                var height = maxResizeFactor * sourceSize.Height;

                UIGraphics.BeginImageContext(new CoreGraphics.CGSize((float)width, (float)height));
                sourceImage.Draw(new CoreGraphics.CGRect(0, 0, (float)width, (float)height));
                resultImage = UIGraphics.GetImageFromCurrentImageContext();
                UIGraphics.EndImageContext();

                return resultImage;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading back Signature Image: " + ex.Message);
            }
            return null;
        }

        public override void ViewDidAppear(bool animated)
        {

            base.ViewDidAppear(animated);


            // Restores the frame recorded at the first layout pass.
            if (origFrame != CGRect.Empty)
                View.Frame = origFrame;

            try
            {
                if (!string.IsNullOrEmpty(SignaturePadBackgroundImagePath) && !dontReload)
                {
                    FileSystem_iOS fileSystem = new FileSystem_iOS();
                    String path = fileSystem.GetFilePath(SignaturePadBackgroundImagePath, true, true);
                    if (File.Exists(path))
                    {
                        using (var image = UIImage.FromFile(path))
                        {
                            UIImage resultImage = MaxResizeImage(image, (float)signaturePad.Frame.Width, (float)signaturePad.Frame.Height);
                            try
                            {
                                // The pad is resized to the image's size, so one tile of the
                                // pattern fills it, and it is centred vertically in the view.
                                signaturePad.BackgroundColor = UIColor.FromPatternImage(resultImage);
                                isCustomSignaturePad = true;
                                var frame = signaturePad.Frame;
                                frame.Y = (View.Frame.Height - resultImage.Size.Height) / 2;
                                frame.Size = resultImage.Size;
                                signaturePad.Frame = frame;
                            }
                            finally
                            {
                                resultImage?.Dispose();
                            }
                        }
                    }
                }
                // Cleared in every case, so only the appearance right after the picker skips the
                // reload.
                dontReload = false;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading back Signature Image: " + ex.Message);
            }

        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            System.Console.WriteLine("SignaturePadContainer" + currentCount);
        }

        /// <summary>
        /// Disposes the pad and every button, skipping any that are null, before disposing the
        /// controller itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            signaturePad?.Dispose();
            signaturePad = null;
            btnSave?.Dispose();
            btnSave = null;
            btnCancel?.Dispose();
            btnCancel = null;
            btnClear?.Dispose();
            btnClear = null;
            btnColorPicker?.Dispose();
            btnColorPicker = null;

            base.Dispose(disposing);

        }

        /// <summary>
        /// Releases only the pad and the Save and Cancel buttons.
        /// </summary>
        public override void ViewDidUnload()
        {
            signaturePad.Dispose();
            signaturePad = null;
            btnSave.Dispose();
            btnSave = null;
            btnCancel.Dispose();
            btnCancel = null;
            base.ViewDidUnload();
        }
    }

    /// <summary>
    /// Adds nothing of its own and passes every element change to SignaturePadRenderer.
    /// </summary>
    public class SignaturePadViewRenderer : SignaturePadRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<BraraTor.UI.Controls.Custom.SignaturePad.SignaturePadView> e)
        {
            base.OnElementChanged(e);
        }

    }
}
