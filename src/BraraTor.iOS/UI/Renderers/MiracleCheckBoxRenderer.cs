/*
 * Renders the XLabs CheckBox on iOS through its CheckBoxRenderer. Both overrides only pass the
 * element-change and property-change events to the base renderer and add no behavior of their own.
 */
using System.ComponentModel;
using XLabs.Forms.Controls;
using BraraTor.iOS.UI.Support;
using UIKit;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleCheckBoxRenderer : CheckBoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<CheckBox> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
