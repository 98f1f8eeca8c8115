// Stand-in for XLabs.Forms.Controls.CheckBoxRenderer and CheckBoxView (XLabs.Forms, iOS).
using System.ComponentModel;
using UIKit;
using Xamarin.Forms.Platform.iOS;

namespace XLabs.Forms.Controls
{
    public partial class CheckBoxView : UIButton
    {
        public CheckBoxView()
        {
            TouchUpInside += (s, e) => Selected = !Selected;
        }

        public string CheckedTitle { set { SetTitle(value, UIControlState.Selected); } }
        public string UncheckedTitle { set { SetTitle(value, UIControlState.Normal); } }
        public bool Checked { get { return Selected; } set { Selected = value; } }
    }

    public partial class CheckBoxRenderer : ViewRenderer<CheckBox, CheckBoxView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<CheckBox> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                var checkBox = new CheckBoxView();
                checkBox.TouchUpInside += (s, args) => Element.Checked = Control.Checked;
                SetNativeControl(checkBox);
            }
            UpdateTexts();
            Control.Checked = Element.Checked;
            UpdateTextColor();
            UpdateFont();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null || Element == null) return;
            switch (e.PropertyName)
            {
                case "Checked": Control.Checked = Element.Checked; break;
                case "CheckedText": case "UncheckedText": case "DefaultText": UpdateTexts(); break;
                case "TextColor": UpdateTextColor(); break;
                case "FontSize": case "FontName": UpdateFont(); break;
            }
        }

        void UpdateTexts()
        {
            Control.CheckedTitle = string.IsNullOrEmpty(Element.CheckedText) ? Element.DefaultText : Element.CheckedText;
            Control.UncheckedTitle = string.IsNullOrEmpty(Element.UncheckedText) ? Element.DefaultText : Element.UncheckedText;
        }

        void UpdateTextColor()
        {
            var color = Element.TextColor == Xamarin.Forms.Color.Default ? UIColor.Black : Element.TextColor.ToUIColor();
            Control.SetTitleColor(color, UIControlState.Normal);
            Control.SetTitleColor(color, UIControlState.Selected);
        }

        void UpdateFont()
        {
            if (Element.FontSize <= 0) return;
            Control.Font = string.IsNullOrEmpty(Element.FontName)
                ? UIFont.SystemFontOfSize((nfloat)Element.FontSize)
                : UIFont.FromName(Element.FontName, (nfloat)Element.FontSize);
        }
    }
}
