/*
 * Maps a MiracleEditor's extra properties onto the native iOS text view: font, text and background
 * colors, alignment, a placeholder label, and a dimmed look when disabled. OnElementChanged
 * applies every setting once when a new element is attached. OnElementPropertyChanged then
 * reapplies only the setting whose property changed. While the text changes and a minimum height
 * is requested, the editor's HeightRequest follows the measured text height, capped by
 * MaximumHeight. SetPlaceholder creates the placeholder label lazily and keeps it in a field, so
 * SetPlaceholderTextColor only has an effect after it, which is why the attach path calls them in
 * that order.
 */
using System;

using Foundation;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

using BraraTor.UI.Controls;


namespace BraraTor.iOS.UI.Renderers
{
	public class MiracleEditorRenderer : EditorRenderer
	{
		
		protected override void OnElementChanged (ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged (e);


			// The cast requires the element to be a MiracleEditor; any other Editor makes it throw
			// InvalidCastException.
			MiracleEditor view = (MiracleEditor)Element;

			if (e.NewElement != null) {
				if (view != null) {
					SetFont (view);
					SetTextColor (view);
					SetTextAlignment (view);
					SetPlaceholder (view);
					SetPlaceholderTextColor (view);
					SetBackgroundColor (view);
					// SetOpacity reads Element.IsEnabled itself rather than taking the view
					// argument.
					SetOpacity ();
				}

				if (Control != null) {

					// Certain controls should not allow/require scrolling while they are being used.
					Control.ScrollEnabled = view.MaximumHeight > 0;
					// Editable is set only here, at attach time; no property-change branch below
					// updates it later.
					Control.Editable = view.IsEditable;
				}
			}

		}

		protected override void OnElementPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
					

			base.OnElementPropertyChanged (sender, e);

			MiracleEditor editor = (MiracleEditor)Element;

			// Hack for Xamarin.Forms 3.3.0 -- The pages do not seem to be layed out correctly before the elements are shown on the screen.
			if (editor.MinimumHeightRequest > 0 && editor.Height < editor.MinimumHeightRequest) {
				editor.HeightRequest = editor.MinimumHeightRequest;
			}

			// At most one setter runs per notification. A Text change refreshes the placeholder so
			// it hides or shows, and it also reaches the resize block below.
			if (e.PropertyName == MiracleEditor.FontProperty.PropertyName) 
				SetFont (editor);
			else if (e.PropertyName == MiracleEditor.HorizontalTextAlignmentProperty.PropertyName) 
				SetTextAlignment (editor);
			else if (e.PropertyName == MiracleEditor.PlaceholderTextColorProperty.PropertyName)
				SetPlaceholderTextColor (editor);
			else if (e.PropertyName == Editor.TextColorProperty.PropertyName) 
				SetTextColor (editor);
			else if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
				SetBackgroundColor (editor);
			else if (e.PropertyName == MiracleEditor.PlaceholderProperty.PropertyName || e.PropertyName == Editor.TextProperty.PropertyName)
				SetPlaceholder (editor);

			
			// Entry.TextProperty and Editor.TextProperty share the property name "Text", so this
			// matches the editor's own text changes.
			if (e.PropertyName == Entry.TextProperty.PropertyName) {
				if (editor.MinimumHeightRequest > 0) {
					// Hack for Xamarin.Forms 3.3.0 -- The pages do not seem to be layed out correctly before the elements are shown on the screen.
					var newHeight = (int)MeasureTextSize (Control.Text, Control.Frame.Width, Control.Font);	
					// Example with MinimumHeightRequest 40, current Height 60 and MaximumHeight
					// 120: a measured 90 requests 90, a measured 150 is capped to 120, a measured
					// 50 shrinks the editor to 50, and a measured 35 leaves it unchanged because
					// it does not exceed the minimum.
					if (newHeight > editor.Height) {
						if (editor.MaximumHeight <= 0 || newHeight < editor.MaximumHeight)
							editor.HeightRequest = newHeight;
						else
							editor.HeightRequest = editor.MaximumHeight;
					} else if (newHeight < editor.Height && newHeight > editor.MinimumHeightRequest){
						editor.HeightRequest = newHeight;
					}
				}
			}
		
			if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) {
				SetOpacity ();
			}
		}
				
						
		/// <summary>
		/// Wraps the text at the given width with unbounded height, measures it using font leading
		/// and line-fragment origin, and adds a fixed 30 points of padding. For example, text that
		/// measures 51 points high returns 81.
		/// </summary>
		public double MeasureTextSize(string text, double width, UIFont font)
		{
			var nsString = new NSString (text);
			var sizeConstraint = new System.Drawing.SizeF ((float) width, float.MaxValue);
			var options = NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.UsesLineFragmentOrigin;
			var attributes = new UIStringAttributes { Font = font };
			var size = nsString.GetBoundingRect (sizeConstraint, options, attributes, null).Size;
			return size.Height + 30;
		}


		/// <summary>
		/// End maps to Right and Start maps to Left.
		/// </summary>
		private void SetTextAlignment (MiracleEditor view)
		{
			switch (view.HorizontalTextAlignment) {
				case TextAlignment.Center:
					Control.TextAlignment = UITextAlignment.Center;
					break;
				case TextAlignment.End:
					Control.TextAlignment = UITextAlignment.Right;
					break;
				case TextAlignment.Start:
					Control.TextAlignment = UITextAlignment.Left;
					break;
			}
		}

		private void SetFont (MiracleEditor view)
		{
			// Font.Default leaves the control's current font in place.
			if (view.Font != Font.Default) {

				UIFont uiFont;

				UIFont control = view.Font.ToUIFont ();

				// Bold is checked first, so a font that is both bold and italic gets only the bold
				// face. The face name is built by stripping spaces from the family and adding a
				// suffix; for example, "Helvetica Neue" becomes "HelveticaNeue-Bold".
				if (view.Font.FontAttributes.HasFlag (FontAttributes.Bold)) {

					uiFont = UIFont.FromName (control.FamilyName.Replace (" ", "") + "-Bold", control.PointSize);

				} else if (view.Font.FontAttributes.HasFlag (FontAttributes.Italic)) {

					uiFont = UIFont.FromName (control.FamilyName.Replace (" ", "") + "-Italic", control.PointSize);

				} else
					uiFont = control;

				// UIFont.FromName returns null for an unknown face name. In that case the system
				// font is used at the requested size, or at the label font size when no positive
				// size is given.
				if (uiFont == null) uiFont = UIFont.SystemFontOfSize (view.Font.FontSize > 0 ? (float)view.Font.FontSize : (float)UIFont.LabelFontSize);

				Control.Font = uiFont;
			}
		}

		private void SetBackgroundColor (MiracleEditor view)
		{

			// Color.Default counts as unset and keeps the native color.
			if (Control != null && view.BackgroundColor != Color.Default) {
				Control.BackgroundColor = view.BackgroundColor.ToUIColor ();
			}
		}

		private void SetTextColor (MiracleEditor view)
		{
			if (Control != null && view.TextColor != Color.Default) {
				Control.TextColor = view.TextColor.ToUIColor ();
			}
		}

		/// <summary>
		/// Lazily created overlay label inside the text view, shared by SetPlaceholder and
		/// SetPlaceholderTextColor.
		/// </summary>
		UILabel placeholderLabel;

		private void SetPlaceholder (MiracleEditor view)
		{
			if (placeholderLabel == null) {
				// The label starts with zero size at offset (5, 8), and SizeToFit below gives it
				// its real size. Because creation happens only once, the Changed handler is
				// subscribed only once.
				placeholderLabel = new UILabel (new CoreGraphics.CGRect (5, 8, 0, 0));
				Control.AddSubview (placeholderLabel);
				Control.Changed += (sender, args) => placeholderLabel.Hidden = !string.IsNullOrEmpty (Control.Text);
			}
			// The label copies whatever font the control has now, so a later font change reaches
			// the placeholder only on the next SetPlaceholder call.
			placeholderLabel.Font = Control.Font;
			placeholderLabel.Text = view.Placeholder;
			placeholderLabel.SizeToFit ();
			placeholderLabel.Hidden = !string.IsNullOrEmpty (Control.Text);
		}

		private void SetPlaceholderTextColor (MiracleEditor view)
		{
			if (placeholderLabel != null && view.PlaceholderTextColor != Color.Default)
				placeholderLabel.TextColor = view.PlaceholderTextColor.ToUIColor ();
		}

		/// <summary>
		/// Disabled editors are drawn at half opacity and enabled ones at full opacity.
		/// </summary>
		private void SetOpacity ()
		{

			if (Element != null && Control != null) {
				if (!Element.IsEnabled) {
					Control.Layer.Opacity = 0.5f;
				} else {
					Control.Layer.Opacity = 1f;
				}
			}
		}

	}
}
