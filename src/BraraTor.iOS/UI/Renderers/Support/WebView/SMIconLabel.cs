/*
 * A UILabel that can draw an image beside its text, placed by an SMIconPosition pair and by the
 * label's TextAlignment. When an icon is set, DrawText measures the text in the width left after
 * the icon and padding. It then sets a fresh UIImageView's X from the alignment and its Y from the
 * vertical position, adds it as a subview, and draws the text into the rect it computed. Setting
 * Icon or IconPadding requests a redraw, so the layout is redone.
 */
using System;
using UIKit;
using CoreGraphics;
using Foundation;
using System.CodeDom.Compiler;

	namespace BraraTor.iOS.UI.Renderers.Support.WebView
	{
		public class SMIconLabel : UILabel
		{
			/// <summary>
			/// Defaults to left and center; changing it requests no redraw, so it takes effect on
			/// the next draw.
			/// </summary>
			private SMIconPosition iconPosition = new SMIconPosition() {
				Horizontal = SMIconHorizontalPosition.Left,
				Vertical = SMIconVerticalPosition.Center
			};
			public  SMIconPosition IconPosition {
				get { return iconPosition;}
				set { iconPosition = value;}
			}

			private UIImageView iconView;

			private float iconPadding;
			public float IconPadding {
				get { return iconPadding;}
				set {
					iconPadding = value;
					SetNeedsDisplay ();
				}
			}

			private UIImage icon;
			public  UIImage Icon {
				get {
					return icon;
				}
				set {
					// Clearing the icon detaches the old image view now, because the next DrawText
					// takes the plain-text path and would leave it in place.
					if (value == null && iconView != null){
						iconView.RemoveFromSuperview ();
					}
					SetNeedsDisplay ();
					icon = value;
				}
			}

			public SMIconLabel ()
			{
				
			}

			public SMIconLabel (CGRect rect) : base (rect)
			{
				
			}

			public SMIconLabel (Foundation.NSCoder coder) : base (coder)
			{
				
			}

			public override void DrawText (CoreGraphics.CGRect rect)
			{
				// With no text nothing is drawn, not even the icon.
				if (Text == null) {
					return;
				}


				if (icon == null) {
					base.DrawText (rect);
				} else {
					if (iconView != null) {
						iconView.RemoveFromSuperview();
					}
						
					// Sized from the icon image, so iconView.Frame.Width and Height below equal
					// the icon's size.
					this.iconView = new UIImageView (icon);
				
					CGRect size = CGRect.Null;
					// The text wraps at the width left after the icon and padding, with unbounded
					// height: a 200 wide label, 20 wide icon and padding 5 wrap at 175.
					CGSize boundingSize = AttributedText.GetBoundingRect (new CGSize (Frame.Width - icon.Size.Width - iconPadding, nfloat.MaxValue), NSStringDrawingOptions.UsesLineFragmentOrigin, null).Size;
					var yOffset = (Frame.Height - iconView.Frame.Height) / 2;
					nfloat height = Frame.Height;
					switch (iconPosition.Horizontal) {
					// Start calculating rect and offsets with the iconPosition
					case SMIconHorizontalPosition.Left:
						switch (this.TextAlignment) {
						// Run additional calculations within each textAlignment
						case UITextAlignment.Left:
							{ var frame = iconView.Frame; frame.Offset (0, yOffset); iconView.Frame = frame; }
							// Icon at the left edge, text fills the rest: with width 200, icon 20
							// and padding 5, the text rect starts at 25 and is 175 wide.
							size = new CGRect (iconView.Frame.Width + iconPadding, 0, Frame.Width - (iconView.Frame.Width + iconPadding), height);
							break;
						case UITextAlignment.Right:
							{ var frame = iconView.Frame; frame.Offset (Frame.Width - boundingSize.Width - iconView.Frame.Width - iconPadding, yOffset); iconView.Frame = frame; }
							// Icon sits just before right-aligned text: with width 200, text 100,
							// icon 20 and padding 5, the icon's x is 75 and the text starts at 95.
							size = new CGRect (Frame.Width - boundingSize.Width - iconPadding, 0, boundingSize.Width + iconPadding, height);
							break;
						default:
							{ var frame = iconView.Frame; frame.Offset ((Frame.Width - boundingSize.Width) / 2 - iconPadding - iconView.Frame.Width, yOffset); iconView.Frame = frame; }
							// Centered text keeps its centered start, and the icon sits the
							// padding plus its own width to the left of it.
							size = new CGRect ((Frame.Width - boundingSize.Width) / 2, 0, boundingSize.Width + iconPadding, height);
							break;
						}
						break;
					case SMIconHorizontalPosition.Right:
						switch (this.TextAlignment) {
						case UITextAlignment.Left:
							{ var frame = iconView.Frame; frame.Offset (boundingSize.Width + iconPadding, yOffset); iconView.Frame = frame; }
							size = new CGRect (0, 0, boundingSize.Width, height);
							break;
						case UITextAlignment.Right:
							{ var frame = iconView.Frame; frame.Offset (Frame.Width - iconView.Frame.Width, yOffset); iconView.Frame = frame; }
							size = new CGRect (Frame.Width - boundingSize.Width - iconView.Frame.Width - iconPadding, 0, boundingSize.Width, height);
							break;
						default:
							{ var frame = iconView.Frame; frame.Offset (Frame.Width / 2 + boundingSize.Width / 2 + iconPadding, yOffset); iconView.Frame = frame; }
							size = new CGRect ((Frame.Width - boundingSize.Width) / 2, 0, boundingSize.Width, height);
							break;
						}
						break;
					}
					// Start calculating rect and offsets with the iconPosition
					switch (this.iconPosition.Vertical) {
					case SMIconVerticalPosition.Top:
						// Top aligns the icon with the top of the text block as if it were
						// vertically centered: label height 40 and text height 20 give y 10.
						iconView.Frame = new CGRect (new CGPoint (iconView.Frame.X, (Frame.Height - boundingSize.Height) / 2), iconView.Frame.Size);
						break;
					case SMIconVerticalPosition.Center:
						iconView.Frame = new CGRect (new CGPoint (iconView.Frame.X, (Frame.Height - iconView.Frame.Height) / 2), iconView.Frame.Size);
						break;
					case SMIconVerticalPosition.Bottom:
						// Bottom aligns the icon's bottom with that block's bottom: 40 - 10 - icon
						// height 10 gives y 20.
						iconView.Frame = new CGRect (new CGPoint (iconView.Frame.X, (Frame.Height - (Frame.Height - boundingSize.Height) / 2) - iconView.Frame.Size.Height), iconView.Frame.Size);
						break;

					}

					AddSubview (iconView);
					base.DrawText (size);

				}
			}

		}
	}
