/*
 * Renders the shared SignaturePadView element with the native SignaturePad2.SignaturePadView. When
 * an element is attached, OnElementChanged creates the native view and copies the element's
 * initial captions, colours and stroke settings. It then hands the element four closures through
 * SetInternals, so shared code can read the image, read or load points and test whether the pad is
 * blank. Later property changes arrive in OnElementPropertyChanged and are pushed to the native
 * control one at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BraraTor.UI.Controls.Custom.SignaturePad;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Renderers.Support.SignaturePad
{
    public class SignaturePadRenderer :
        ViewRenderer<SignaturePadView, SignaturePad2.SignaturePadView>
    {
        /// <summary>
        /// The native pad, which is also exposed as Control after SetNativeControl.
        /// </summary>
        private SignaturePad2.SignaturePadView view;

        protected override void OnElementChanged(ElementChangedEventArgs<SignaturePadView> e)
        {
            // Disposes the held native view when the old element is being replaced or no element
            // remains.
            if (e.OldElement != null || Element == null)
            {
                this.view.Dispose();
                this.view = null;
            }

            if (e.NewElement != null)
            {
                // Reuses the native view if one is still held, and otherwise creates it.
                if (this.view == null)
                {
                    this.view = new SignaturePad2.SignaturePadView();
                }

                // Initial values
                var nel = e.NewElement;

                // Default values are skipped so the native pad keeps its own styling.
                // Color.Default colours, blank or whitespace strings and a stroke width of zero or
                // less all leave the native value untouched.
                if (nel.BackgroundColor != Xamarin.Forms.Color.Default)
                    this.view.BackgroundColor = nel.BackgroundColor.ToUIColor();

                if (!String.IsNullOrWhiteSpace(nel.CaptionText))
                    this.view.Caption.Text = nel.CaptionText;
                if (nel.CaptionTextColor != Xamarin.Forms.Color.Default)
                    this.view.Caption.TextColor = nel.CaptionTextColor.ToUIColor();

                if (!String.IsNullOrWhiteSpace(nel.ClearText))
                    this.view.ClearLabel.SetTitle(nel.ClearText, UIControlState.Normal);
                if (nel.ClearTextColor != Xamarin.Forms.Color.Default)
                    this.view.ClearLabel.SetTitleColor(nel.ClearTextColor.ToUIColor(), UIControlState.Normal);

                if (!String.IsNullOrWhiteSpace(nel.PromptText))
                    this.view.SignaturePrompt.Text = nel.PromptText;
                if (nel.PromptTextColor != Xamarin.Forms.Color.Default)
                    this.view.SignaturePrompt.TextColor = nel.PromptTextColor.ToUIColor();

                if (nel.SignatureLineColor != Xamarin.Forms.Color.Default)
                    this.view.SignatureLineColor = nel.SignatureLineColor.ToUIColor();

                if (nel.StrokeColor != Xamarin.Forms.Color.Default)
                    this.view.StrokeColor = nel.StrokeColor.ToUIColor();
                if (nel.StrokeWidth > 0)
                    this.view.StrokeWidth = nel.StrokeWidth;

                // Platform-specific methods
                //
                // Define methods to set internals...
                Func<ImageFormatType, Stream> getImage = (imgFormat) =>
                    imgFormat == ImageFormatType.Jpeg
                        ? this.view.GetImage(true, true).AsJPEG().AsStream()
                        : this.view.GetImage(true, true).AsPNG().AsStream();

                // Points are converted between native CGPoint and shared DrawPoint with float X
                // and Y, in both directions. The image closure above returns a JPEG stream only
                // for ImageFormatType.Jpeg, and PNG for every other format.
                Func<IEnumerable<DrawPoint>> getPoints = () =>
                    this.view.Points
                        .Select(x => new DrawPoint((float)x.X, (float)x.Y));

                // The converted points are collected into an array before LoadPoints receives
                // them.
                Action<IEnumerable<DrawPoint>> setPoints = (x) =>
                    this.view.LoadPoints(x.Select(y => new CoreGraphics.CGPoint(y.X, y.Y)).ToArray());

                // Each closure reads the view field when it is called, so it uses whichever native
                // view the renderer holds at that time.
                Func<bool> getIsBlank = () => this.view.IsBlank;

                // ...and send them to the Element
                this.Element.SetInternals(getImage, getPoints, setPoints, getIsBlank);

                // Sets the native view to be the iOS control.
                this.SetNativeControl(this.view);
            }

            // Runs last, so the base renderer already sees the native control in place.
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender,
                PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes that arrive before the native control exists, or after the element is gone,
            // are ignored.
            if (Element == null || Control == null) return;

            // Here view is the Forms element, not the native field of the same name.
            SignaturePadView view = Element;

            // Unlike the initial copy in OnElementChanged, these branches apply the new value as
            // it is, without the default-colour, blank-text or positive-width checks.
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                this.Control.BackgroundColor = view.BackgroundColor.ToUIColor();
            }
            else if (e.PropertyName == SignaturePadView.CaptionTextProperty.PropertyName)
            {
                this.Control.Caption.Text = view.CaptionText;
            }
            else if (e.PropertyName == SignaturePadView.CaptionTextColorProperty.PropertyName)
            {
                this.Control.Caption.TextColor = view.CaptionTextColor.ToUIColor();
            }

            else if (e.PropertyName == SignaturePadView.ClearTextProperty.PropertyName)
            {
                // Only the Normal-state title and colour of the clear button are changed.
                this.Control.ClearLabel.SetTitle(view.ClearText, UIControlState.Normal);
            }
            else if (e.PropertyName == SignaturePadView.ClearTextColorProperty.PropertyName)
            {
                this.Control.ClearLabel.SetTitleColor(view.ClearTextColor.ToUIColor(), UIControlState.Normal);
            }


            else if (e.PropertyName == SignaturePadView.PromptTextProperty.PropertyName)
            {
                this.Control.SignaturePrompt.Text = view.PromptText;
            }
            else if (e.PropertyName == SignaturePadView.PromptTextColorProperty.PropertyName)
            {
                this.Control.SignaturePrompt.TextColor = view.PromptTextColor.ToUIColor();
            }


            else if (e.PropertyName == SignaturePadView.SignatureLineColorProperty.PropertyName)
            {
                this.Control.SignatureLineColor = view.SignatureLineColor.ToUIColor();
            }

            else if (e.PropertyName == SignaturePadView.StrokeColorProperty.PropertyName)
            {
                this.Control.StrokeColor = view.StrokeColor.ToUIColor();
            }
            else if (e.PropertyName == SignaturePadView.StrokeWidthProperty.PropertyName)
            {
                this.Control.StrokeWidth = view.StrokeWidth;
            }
        }
    }
}
