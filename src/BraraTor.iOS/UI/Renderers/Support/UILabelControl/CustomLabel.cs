/*
 * Provides a UILabel with equal top and bottom padding. TextRectForBounds grows the text rectangle
 * by the padding above and below, and DrawText shrinks the drawing rectangle by the same amount,
 * so the text is drawn inside the larger area.
 */
using System;
using UIKit;

namespace BraraTor.iOS.UI.Renderers.Support.UILabelControl
{
    public class CustomLabel : UILabel
    {
        /// <summary>
        /// Vertical padding in points, applied at both top and bottom. The left and right insets
        /// stay 0.
        /// </summary>
        public float padding = 0f;
        UIEdgeInsets edgeInsets = new UIEdgeInsets(0, 0, 0, 0);
        public bool shouldApplyTopPadding = false;

        public CustomLabel(System.Drawing.RectangleF rect) : base(rect)
        {

        }
        public override void DrawText(CoreGraphics.CGRect rect)
        {

            var r = rect;
            edgeInsets.Top = padding;
            edgeInsets.Bottom = padding;
            r = edgeInsets.InsetRect(r);
            base.DrawText(r);
        }
        public override CoreGraphics.CGRect TextRectForBounds(CoreGraphics.CGRect bounds, nint numberOfLines)
        {
            var r = base.TextRectForBounds(bounds, numberOfLines);
            edgeInsets.Top = padding;
            edgeInsets.Bottom = padding;

            // With padding 5, a base rectangle at y 0 with height 20 becomes y -5 with height 30.
            r.X -= edgeInsets.Left;
            r.Y -= edgeInsets.Top;
            r.Width += (edgeInsets.Left + edgeInsets.Right);
            r.Height += (edgeInsets.Top + edgeInsets.Bottom);

            return r;
        }
    }
}
