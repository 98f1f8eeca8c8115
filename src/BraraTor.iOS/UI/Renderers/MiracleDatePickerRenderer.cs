/*
 * Adapts the iOS date picker for MiracleDatePicker. A minimum date shows as empty text, focusing
 * an empty picker fills in the current date, a disabled picker is dimmed, and a custom font also
 * gets a thin border. When the element changes, the renderer hooks the Focused event and applies
 * text, opacity and font. Later property changes re-run the matching helpers, and date changes
 * also re-measure the text so WidthRequest can grow to fit it.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using System.Linq;
using BraraTor.UI.Controls;
using UIKit;

namespace BraraTor.iOS.UI.Renderers
{
    class MiracleDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// This is the fallback width for an empty picker. It is also the only current width at
        /// which SetWidth will shrink the picker to fit its text.
        /// </summary>
        double minWidth = 50;
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Element.Focused += Element_Focused;
                SetDateValue();
                SetOpacity();
                if (Element is MiracleDatePicker && (Element as MiracleDatePicker).Font != null)
                {
                    SetFont((MiracleDatePicker)Element);
                }
            }

            if (e.OldElement != null)
            {
                // Detaching from the old element stops a replaced element from still calling
                // Element_Focused.
                e.OldElement.Focused -= Element_Focused;
            }
        }

        private void SetOpacity()
        {
            if (Element != null && Control != null)
            {
                if (!Element.IsEnabled)
                {
                    Control.Layer.Opacity = .5f;
                }
                else
                {
                    Control.Layer.Opacity = 1f;
                }
            }
            return;
        }

        private void SetDateValue()
        {
            // The cast has no check, so the element must be a MiracleDatePicker.
            MiracleDatePicker date = (MiracleDatePicker)Element;
            if (date.Date.IsMinDate())
            {
                Control.Text = "";
            }
            else
            {
                Control.Text = date.Date.ToString(date.Format);
            }
            return;
        }

        private void SetFont(MiracleDatePicker view)
        {
            // When the font is Font.Default, the native font and layer are left untouched.
            if (view.Font != Font.Default)
            {
                var uiFont = view.Font.ToUIFont();

                if (uiFont == null)
                    uiFont = UIFont.SystemFontOfSize((nfloat)(view.Font.FontSize > 0 ? view.Font.FontSize : UIFont.LabelFontSize));

                if (view.Font.FontAttributes.HasFlag(FontAttributes.Bold))
                {
                    // Builds a face name from the family name with spaces removed, so "Helvetica
                    // Neue" becomes "HelveticaNeue-Bold". If no font has that name, FromName
                    // returns null and the plain font stays. Bold is checked first, so a bold
                    // italic font gets only the bold face.
                    var newFont = UIFont.FromName(uiFont.FamilyName.Replace(" ", "") + "-Bold", uiFont.PointSize);
                    uiFont = newFont ?? uiFont;
                }
                else if (view.Font.FontAttributes.HasFlag(FontAttributes.Italic))
                {
                    var newFont = UIFont.FromName(uiFont.FamilyName.Replace(" ", "") + "-Italic", uiFont.PointSize);
                    uiFont = newFont ?? uiFont;
                }
                Control.Layer.BorderWidth = 1f;
                Control.Layer.CornerRadius = 1f;
                // The border takes the control's background colour, or null when no background
                // colour is set.
                Control.Layer.BorderColor = Control.BackgroundColor?.CGColor;
                Control.Font = uiFont;
            }
            return;
        }

        private void Element_Focused(object sender, FocusEventArgs e)
        {
            MiracleDatePicker date = Element as MiracleDatePicker;

            // On focus, an unset date becomes the current time, and the same value is also stored
            // in MiracleDatePicker.ValueProperty.
            if (date.Date.IsMinDate())
            {
                Element.Date = DateTime.Now;
                Element.SetValue(MiracleDatePicker.ValueProperty, Element.Date);
            }
            else
                Element.Date = date.Date;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.WidthProperty.PropertyName)
            {
                SetWidth();
            }
            if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                ResizeHeight();
            }
            if (e.PropertyName == DatePicker.DateProperty.PropertyName)
            {
                SetDateValue();
                SetWidth();
            }
            // A change to the custom date refreshes the text and width in the same way as a Date
            // change.
            if (e.PropertyName == MiracleDatePicker.CustomDateProperty.PropertyName)
            {
                SetDateValue();
                SetWidth();
            }
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                SetOpacity();
            }
        }

        void ResizeHeight()
        {
            // Height is sized only when no HeightRequest is set; a non-negative request is left
            // alone.
            if (Element.HeightRequest >= 0)
                return;
            var tempField = new UITextField { Font = Control.Font };

            // Takes the taller of the current bounds and a text field's natural height in the
            // control's font. With bounds of 30 and a natural height of 34, the frame becomes 34
            // high and HeightRequest becomes 44.
            var height = Math.Max(Element.Bounds.Height, tempField.IntrinsicContentSize.Height);

            Control.Frame = new CoreGraphics.CGRect(0, 0, Element.Width, height);
            Element.HeightRequest = height + 10;
        }

        void SetWidth()
        {
            MiracleDatePicker view = (MiracleDatePicker)Element;
            if (!string.IsNullOrEmpty(Control.Text))
            {
                var textWidth = MeasureTextSize(Control.Text, Control.Frame.Height, Control.Font);
                // The picker grows to fit text wider than its current width; text measuring 120 on
                // a 100-wide picker sets WidthRequest to 120. Narrower text shrinks the picker
                // only when its width is exactly minWidth.
                if (textWidth > view.Width)
                {
                    view.WidthRequest = textWidth;
                }
                else if (textWidth < view.Width && view.Width == minWidth)
                {
                    view.WidthRequest = textWidth;
                }
            }
            else
            {
                // An empty picker narrower than minWidth gets minWidth, but only if no positive
                // WidthRequest was already set.
                if (view.Width < minWidth)
                {
                    if (view.WidthRequest <= 0)
                    {
                        view.WidthRequest = minWidth;
                    }
                }
            }
        }

        public double MeasureTextSize(string text, double height, UIFont font)
        {
            var ocString = new Foundation.NSString(text);

            // The width is unbounded and the height fixed, so the text is measured without
            // wrapping.
            var sizeConstraint = new System.Drawing.SizeF(float.MaxValue, (float)height);

            var options = Foundation.NSStringDrawingOptions.UsesFontLeading | Foundation.NSStringDrawingOptions.UsesLineFragmentOrigin;

            var attributes = new UIStringAttributes { Font = font };

            var boundingRect = ocString.GetBoundingRect(
                sizeConstraint,
                options,
                attributes,
                null
            );

            var width = boundingRect.Size.Width;
            // Adds 22 to the measured width, so text measuring 80 wide returns 102.
            return width + 22;
        }
    }
}
