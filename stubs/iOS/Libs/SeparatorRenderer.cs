// Stand-in for XLabs.Forms.Controls.SeparatorRenderer and SeparatorView (XLabs.Forms, iOS).
using System.ComponentModel;
using UIKit;
using Xamarin.Forms.Platform.iOS;

namespace XLabs.Forms.Controls
{
    // The line it draws is described by its properties (no drawing engine).
    public partial class SeparatorView : UIView
    {
        public SeparatorOrientation Orientation { get; set; }
        public double Thickness { get; set; }
        public UIColor StrokeColor { get; set; }
    }

    public partial class SeparatorRenderer : ViewRenderer<Separator, SeparatorView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Separator> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new SeparatorView());
            SetProperties();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null && Element != null) SetProperties();
        }

        void SetProperties()
        {
            Control.Orientation = Element.Orientation;
            Control.Thickness = Element.Thickness;
            // StrokeType, SpacingBefore and SpacingAfter of the XLabs separator are not copied
            // here.
            Control.StrokeColor = Element.Color.ToUIColor();
        }
    }
}
