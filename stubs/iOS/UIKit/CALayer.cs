// Stand-in for CoreAnimation.CALayer (Xamarin.iOS): a view's layer holds its border, corner and shadow state;
// its frame is the view's frame and its opacity the view's alpha.
using CoreGraphics;
using Foundation;
using UIKit;

namespace CoreAnimation;

public partial class CALayer : NSObject
{
    CGRect frame;
    internal UIView View;

    public virtual CGRect Frame
    {
        get => View?.Frame ?? frame;
        set { if (View != null) View.Frame = value; else frame = value; }
    }

    public CGRect Bounds => new CGRect(CGPoint.Empty, Frame.Size);
    public nfloat CornerRadius { get; set; }
    public nfloat BorderWidth { get; set; }
    public CGColor BorderColor { get; set; }
    public CGColor BackgroundColor { get; set; }
    public bool MasksToBounds { get; set; }
    public float Opacity { get; set; } = 1;
    public float ShadowOpacity { get; set; }
    public CGSize ShadowOffset { get; set; } = new CGSize(0, -3);
}
