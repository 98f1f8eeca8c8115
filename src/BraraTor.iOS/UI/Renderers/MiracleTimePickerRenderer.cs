/*
 * Extends the stock iOS time picker renderer so the field shows blank text when the custom
 * nullable Time has no value, and styles the text field with a border, the element's font and half
 * opacity while disabled. OnElementChanged applies text, opacity and font once and subscribes to
 * Focused. Property changes refresh the text whenever the standard or the custom time changes, and
 * focusing an empty picker gives it a time of zero.
 */
using System;
using System.ComponentModel;
using BraraTor.iOS.UI.Renderers;
using BraraTor.UI.Controls;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

[assembly: ExportRenderer(typeof(MiracleTimePicker), typeof(MiracleTimePickerRenderer))]
namespace BraraTor.iOS.UI.Renderers
{
    class MiracleTimePickerRenderer : Xamarin.Forms.Platform.iOS.TimePickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            var miracleView = ((MiracleTimePicker)Element);
            if (e.NewElement != null)
            {
                SetTimeValue();
                SetOpacity();

                if (Element is MiracleTimePicker && (Element as MiracleTimePicker).Font != null)
                {
                    SetFont(miracleView);
                }

                Control.Layer.BorderWidth = 1;
                Control.Layer.CornerRadius = 1;
                // The border takes the field's current background colour, if it has one.
                Control.Layer.BorderColor = Control.BackgroundColor?.CGColor;
                if (!Element.IsEnabled)
                    Control.BackgroundColor = Color.Default.ToUIColor();

                miracleView.Focused += View_Focused;
            }
            if (e.OldElement != null)
            {
                // Unsubscribing the old element keeps it from calling into this renderer after
                // replacement.
                e.OldElement.Focused -= View_Focused;
            }
        }

        void View_Focused(object sender, FocusEventArgs e)
        {
            var picker = (MiracleTimePicker)Element;
            if (!picker.Time.HasValue)
            {
                picker.SetValue(MiracleTimePicker.CustomTimeProperty, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Formats the time of day on today's date with the element's Format; an empty Time leaves
        /// the field blank instead of showing a default time. Example: 14:05:00 with "HH:mm" shows
        /// "14:05".
        /// </summary>
        void SetTimeValue()
        {
            var miracleView = ((MiracleTimePicker)Element);
            if (!miracleView.Time.HasValue)
                Control.Text = "";
            else
                Control.Text = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, miracleView.Time.Value.Hours, miracleView.Time.Value.Minutes, miracleView.Time.Value.Seconds).ToString(Element.Format);
            return;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && Element != null)
            {
                // A change to the standard Time is mirrored into the custom Time before the text
                // is refreshed below.
                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    ((MiracleTimePicker)Element).Time = Element.Time;
                }

                if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
                {
                    ResizeHeight();
                }

                if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
                    SetTimeValue();
                if (e.PropertyName == MiracleTimePicker.CustomTimeProperty.PropertyName)
                    SetTimeValue();

                if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                {
                    SetOpacity();
                }
            }
        }

        void SetOpacity()
        {
            if (Element != null && Control != null)
            {
                Control.Layer.Opacity = Element.IsEnabled ? 1f : 0.5f;
            }
        }

        /// <summary>
        /// Runs only while HeightRequest is negative. It frames the control at the larger of the
        /// current bounds height and a text field's natural height for this font, then requests 10
        /// more. Example: bounds 20 and natural height 30 frame at 30 and request 40.
        /// </summary>
        void ResizeHeight()
        {
            if (Element.HeightRequest >= 0)
                return;
            var desiredHeight = Math.Max(Element.Bounds.Height, new UITextField { Font = Control.Font }.IntrinsicContentSize.Height);
            Control.Frame = new CoreGraphics.CGRect(0, 0, (float)Element.Width, (float)desiredHeight);
            Element.HeightRequest = desiredHeight + 10;
        }

        /// <summary>
        /// A missing bold or italic face keeps the base font, and the system font is used only when
        /// the base font cannot be created.
        /// </summary>
        private void SetFont(MiracleTimePicker view)
        {
			if (view.Font != Xamarin.Forms.Font.Default)
			{
				UIFont font = view.Font.ToUIFont();

				if (font == null)
					font = UIFont.SystemFontOfSize(view.Font.FontSize > 0 ? (float)view.Font.FontSize : UIFont.LabelFontSize);

				if (view.Font.FontAttributes.HasFlag(FontAttributes.Bold))
				{
					UIFont boldFont = UIFont.FromName(font.FamilyName.Replace(" ", "") + "-Bold", font.PointSize);
					font = (boldFont ?? font);
				}
				else if (view.Font.FontAttributes.HasFlag(FontAttributes.Italic))
				{
					UIFont italicFont = UIFont.FromName(font.FamilyName.Replace(" ", "") + "-Italic", font.PointSize);
					font = (italicFont ?? font);
				}

				Control.Font = font;
			}
		}
    }
}
