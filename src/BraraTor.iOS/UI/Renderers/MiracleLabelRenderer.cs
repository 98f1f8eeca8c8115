/*
 * Renders a MiracleLabel through a CustomLabel native control, created with half of the element's
 * Padding. Background and text colours are applied only when they are not the default, both at
 * creation and when those properties change. Fonts go through SetFont, which builds a bold or
 * italic face by name. The desired size the renderer reports is taller by the full Padding.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using UIKit;
using BraraTor.iOS.UI.Support;
using CoreGraphics;
using Foundation;
using BraraTor.Logging;
using BraraTor.iOS.UI.Renderers.Support.UILabelControl;

namespace BraraTor.iOS.UI.Renderers
{
	public class MiracleLabelRenderer : LabelRenderer
	{
        private static Logger log = Logger.GetInstance("MiracleLabelRenderer");
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null)
            {
                // The native label is created only once, before base.OnElementChanged, so the base
                // renderer uses it instead of making its own; a Padding of 10 gives a CustomLabel
                // padding of 5.
                if (Control == null)
                {
                    SetNativeControl(new CustomLabel(System.Drawing.RectangleF.Empty));
                    (Control as CustomLabel).padding = (Element as BraraTor.UI.Controls.MiracleLabel).Padding / 2f;
                }
            }

            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {

                if (Element.BackgroundColor != Color.Default)
                    Control.BackgroundColor = Element.BackgroundColor.ToUIColor();
                if (Element.TextColor != Color.Default)
                    Control.TextColor = Element.TextColor.ToUIColor();

                SetFont(Element as BraraTor.UI.Controls.MiracleLabel);
            }
        }

        /// <summary>
        /// A positive base height grows by Padding, so 20 with a Padding of 10 becomes 30; a zero
        /// height is returned unchanged.
        /// </summary>
        public override SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {

            SizeRequest result = base.GetDesiredSize(widthConstraint, heightConstraint);
            Size size = result.Request;
            if (size.Height > 0)
            {
                size.Height += (Element as BraraTor.UI.Controls.MiracleLabel).Padding;
                result.Request = size;
            }
            return result;
        }

        /// <summary>
        /// Does nothing for the default font. Bold wins over italic, so bold plus italic gives
        /// bold. The face name is the family without spaces plus a suffix, for example "Helvetica
        /// Neue" becomes "HelveticaNeue-Bold". If no such face exists, it falls back to the system
        /// font at the element's size, or at UIFont.LabelFontSize when that size is not positive.
        /// </summary>
        private void SetFont(BraraTor.UI.Controls.MiracleLabel view)
        {
            if (view.Font != Font.Default)
            {
                UIFont uiFont = view.Font.ToUIFont();

                if (view.FontAttributes.HasFlag(FontAttributes.Bold))
                {
                    uiFont = UIFont.FromName(uiFont.FamilyName.Replace(" ", "") + "-Bold", uiFont.PointSize);
                }
                else if (view.FontAttributes.HasFlag(FontAttributes.Italic))
                {
                    uiFont = UIFont.FromName(uiFont.FamilyName.Replace(" ", "") + "-Italic", uiFont.PointSize);
                }

                if (uiFont == null)
                    uiFont = UIFont.SystemFontOfSize(view.Font.FontSize > 0 ? (float)view.Font.FontSize : UIFont.LabelFontSize);

                Control.Font = uiFont;

            }

        }

        /// <summary>
        /// Only background colour, text colour and font changes are applied here. Any exception is
        /// logged as a warning rather than passed to the caller.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                // This is a direct cast, so an element of another type throws and ends up in the
                // catch below.
                BraraTor.UI.Controls.MiracleLabel view = (BraraTor.UI.Controls.MiracleLabel)Element;
                if (view != null)
                {
                    if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                    {
                        if (view.BackgroundColor != Color.Default)
                            Control.BackgroundColor = view.BackgroundColor.ToUIColor();
                    }
                    else if (e.PropertyName == Label.TextColorProperty.PropertyName)
                    {
                        if (view.TextColor != Color.Default)
                            Control.TextColor = view.TextColor.ToUIColor();
                    }
                    else if (e.PropertyName == Label.FontProperty.PropertyName)
                    {
                        SetFont(view);
                    }
                }
            }catch(Exception ex)
            {
                log.warn("Crash in label renderer",ex);
            }
        }

	}
}
