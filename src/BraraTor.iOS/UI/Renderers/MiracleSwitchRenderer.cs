using BraraTor.UI.Controls;
using BraraTor.iOS.UI.Renderers;
using Xamarin.Forms.Platform.iOS;
using Xamarin.Forms;
using static Xamarin.Forms.Application;
using UIKit;
using BraraTor.iOS.UI.Renderers.Support;

namespace BraraTor.iOS.UI.Renderers
{
    class MiracleSwitchRenderer : SwitchRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            // The base call creates the native UISwitch, so it must come before anything below
            // that writes to Control.
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var custSwitch = e.NewElement as MiracleSwitch;
                if (custSwitch.OffColorTint != Color.Default)
                {
                    // Off Tint doesn't work in IOS, so approx results by having background color as white
                    // and making bounds fit the control so, tint off color shows outside the switch
                    Control.BackgroundColor = UIColor.White;
                    // Rounds the white background so its corners follow the switch's pill shape.
                    Control.Layer.CornerRadius = 16;
                }

                // Color.Default means the tint was never set, so the platform's default on-tint is
                // kept.
                if (custSwitch.OnColorTint != Color.Default)
                    Control.OnTintColor = custSwitch.OnColorTint.ToUIColor();
            }
        }
    }
}
