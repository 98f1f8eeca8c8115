/*
 * Underlines the whole text of a native label, text field or button while the effect is attached,
 * and removes the underline on detach. SetUnderline copies the control's current attributed text,
 * adds or strips the single-underline attribute over its full range, and hands the copy to
 * SetAttributedText, which writes it back through the setter that matches the control type. When
 * the element's text changes, the underline is applied again so the new text is underlined too.
 */
using System;

using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Foundation;

namespace BraraTor.iOS.UI.Renderers.Effects
{
    class MiracleUnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }

        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(
                 System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            // Both plain and formatted text changes replace the native attributed text, so the
            // underline is added again on top of the new string.
            if (args.PropertyName == Label.TextProperty.PropertyName ||
                args.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                SetUnderline(true);

            }
        }

        private void SetUnderline(bool underlined)
        {
            try
            {

                NSMutableAttributedString attrtext = new NSMutableAttributedString();
                NSRange all;

                // Starts from the control's existing attributed text so fonts and colours already
                // set are kept. For any other control type attrtext stays empty and
                // SetAttributedText changes nothing.
                if (Control is UILabel)
                {
                    UILabel label = (UILabel)Control;
                    attrtext = new NSMutableAttributedString(label.AttributedText);
                }
                else if (Control is UITextField)
                {
                    UITextField text = (UITextField)Control;
                    attrtext = new NSMutableAttributedString(text.AttributedText);
                }
                else if (Control is UIButton)
                {
                    UIButton button = (UIButton)Control;
                    attrtext = new NSMutableAttributedString(button.TitleLabel.AttributedText); 

                }
                // The range covers every character: "Hello" gives location 0 and length 5.
                all = new NSRange(0, attrtext.Length);

                if (underlined)
                {
                    attrtext.AddAttribute(UIStringAttributeKey.UnderlineStyle,
                      NSNumber.FromInt32((int)NSUnderlineStyle.Single), all);

                    SetAttributedText(attrtext);

                    return;
                }

                // Removing over the full range also clears any underline the text carried before
                // the effect was attached.
                attrtext.RemoveAttribute(UIStringAttributeKey.UnderlineStyle, all);
                SetAttributedText(attrtext);

            }
            catch (Exception ex)
            {
                // A failure while reading or writing the attributed text is only logged, and the
                // control keeps its previous text.
                Console.WriteLine("Cannot underline Label. Error: {0} ", ex.Message);
            }


        }

        /// <summary>
        /// For a button only the Normal-state title is replaced, so other states keep their own
        /// titles.
        /// </summary>
        private void SetAttributedText(NSAttributedString attrtext)
        {
            if (Control is UILabel)
                ((UILabel)Control).AttributedText = attrtext;
            else if (Control is UITextField)
                ((UITextField)Control).AttributedText = attrtext;
            else if (Control is UIButton)
                ((UIButton)Control).SetAttributedTitle(attrtext, UIControlState.Normal);
        }
    }
}
