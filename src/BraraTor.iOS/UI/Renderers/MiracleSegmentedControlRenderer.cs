/*
 * Renders the shared segmented control on iOS as a plain container view holding one UIButton per
 * item, laid out in a grid. OnElementChanged creates the container and runs the setup steps in
 * order, and each later property change reruns only the step it affects. The buttons and items
 * lists are index-aligned, so button i shows item i, and the selection code maps a button back to
 * its value through buttons.IndexOf. Taps and bound-value changes both go through
 * SetSelectedButton, which updates selectedButton, selectedButtons and the element's SelectedValue
 * and SelectedValues, with bUpdating keeping the resulting property changes from re-entering it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls;
using UIKit;
using Foundation;
using System.Drawing;
using CoreGraphics;

[assembly: ExportRenderer(typeof(MiracleSegmentedControl), typeof(BraraTor.iOS.UI.Renderers.MiracleSegmentedControlRenderer))]
namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleSegmentedControlRenderer : ViewRenderer<MiracleSegmentedControl, UIView>
    {
        /// <summary>
        /// Native buttons in the same order as items, so index i in each list describes the same
        /// segment.
        /// </summary>
        List<UIButton> buttons = new List<UIButton>();
		/// <summary>
		/// Buttons currently selected, in the order they were added; when one is deselected, the
		/// last remaining entry becomes selectedButton.
		/// </summary>
		List<UIButton> selectedButtons = new List<UIButton>();
        UIView container;
        /// <summary>
        /// Most recently selected button; SetColor skips it so that its selected colours survive a
        /// colour change.
        /// </summary>
        UIButton selectedButton = null;
        List<MiracleSegmentedControl.SegmentItem> items = new List<MiracleSegmentedControl.SegmentItem>();
        /// <summary>
        /// Set while SetSelectedButton writes SelectedValue and SelectedValues; those writes call
        /// back into SetSelectedButton through OnElementPropertyChanged, and the flag makes that
        /// nested call return at once.
        /// </summary>
        bool bUpdating = false;
        protected override void OnElementChanged(ElementChangedEventArgs<MiracleSegmentedControl> e)
        {
            if (e.OldElement != null)
            {
                // Unsubscribe from event handlers and cleanup any resources
                CleanUp();
            }

            if (e.NewElement != null)
            {
                // Configure the control and subscribe to event handlers
                container = new UIView();
                // SetColor, SetFont, SetSelectedColor and SetSize do nothing while Control is
                // null, so the container must be set before they run.
                SetNativeControl(container);
                // buttons is still empty here, so this call has no visible effect; SetItems
                // assigns colours as it creates each button.
                SetColor();
                SetItems();
                SetFont();
                SetSelectedColor();
                SetSize();
                // With AutoSelectFirst on, SetItems has already selected the first button;
                // otherwise the element's bound SelectedValue (single) or SelectedValues (multi)
                // is applied again here.
                if (!Element.AutoSelectFirst)
                {
                    if (Element.MultiSelect)
                        SetSelectedValues();
                    else
                        SetSelectedValue();
                }
            }

            base.OnElementChanged(e);
        }

        /// <summary>
        /// With no WidthRequest, the desired width is the sum of each item's text width plus 10
        /// points, and the height is MinimumHeightRequest if positive, else 40. Example: items
        /// measuring 30 and 50 give 30+10+50+10 = 100.
        /// </summary>
        public override SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            var size = base.GetDesiredSize(widthConstraint, heightConstraint);
            if (Element.WidthRequest < 0)
            {
                float calculatedWidth = 0;
                foreach (var i in items)
                {
                    float fltWidth = (float)i.Display.StringSize(Element.Font.ToUIFont()).Width;
                    calculatedWidth += fltWidth + 10;
                }
                size.Request = new Xamarin.Forms.Size(calculatedWidth, Element.MinimumHeightRequest > 0 ? Element.MinimumHeightRequest : 40);
            }
            return size;
        }

        /// <summary>
        /// Disposes the outgoing element's buttons and container and swaps every list for a new
        /// one, so the next element starts with no buttons, items or selection.
        /// </summary>
        void CleanUp()
        {
            if (selectedButtons != null)
			{
				selectedButtons.Clear();
				selectedButtons = new List<UIButton>();
			}
			selectedButton = null;
            foreach (var b in buttons)
                b.Dispose();
            buttons.Clear();
            buttons = new List<UIButton>();
            if (container != null)
                container.Dispose();
            container = null;
            items.Clear();
			items = new List<MiracleSegmentedControl.SegmentItem>();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == MiracleSegmentedControl.TextColorProperty.PropertyName)
				SetColor();
			else if (e.PropertyName == MiracleSegmentedControl.BackgroundColorProperty.PropertyName)
				SetColor();
			else if (e.PropertyName == MiracleSegmentedControl.FontProperty.PropertyName)
				SetFont();
			else if (e.PropertyName == MiracleSegmentedControl.SelectedColorsProperty.PropertyName)
				SetSelectedColor();
			else if (e.PropertyName == MiracleSegmentedControl.SelectedTextColorsProperty.PropertyName)
				SetSelectedColor();
			else if (e.PropertyName == MiracleSegmentedControl.ItemsSourceProperty.PropertyName)
			{
				// An items change rebuilds the buttons, derives a height from the new text, lays
				// out, then forces a Forms layout so the new size request takes effect.
				SetItems();
				// AdjustHeight runs before SetSize so that the layout uses the updated
				// HeightRequest.
				AdjustHeight();
				SetSize();
				Element.ForceLayout();
			}
			else if (e.PropertyName == MiracleSegmentedControl.WidthProperty.PropertyName)
			{
				SetSize();
			}
			else if (e.PropertyName == MiracleSegmentedControl.HeightProperty.PropertyName)
			{
				AdjustHeight();
				SetSize();
			}
			else if (e.PropertyName == MiracleSegmentedControl.SelectedValueProperty.PropertyName)
			{
				SetSelectedValue();
			}
			else if (e.PropertyName == MiracleSegmentedControl.ButtonsPerRowProperty.PropertyName)
			{
				AdjustHeight();
			}
			else if (e.PropertyName == MiracleSegmentedControl.SelectedValuesProperty.PropertyName)
			{
				SetSelectedValues();
}
        }

		/// <summary>
		/// Passes each selected button whose value is missing from SelectedValues (every selected
		/// button when the list is null) to SetSelectedButton, which deselects it. The loop walks a
		/// copy because that call edits selectedButtons. Each listed value is then selected by text
		/// match.
		/// </summary>
		void SetSelectedValues()
		{
			var list = Element.SelectedValues;
			foreach (var b in selectedButtons.ToList())
				if (list == null || !list.Contains(items[buttons.IndexOf(b)].Value))
					SetSelectedButton(b);
			if (list == null)
				return;

			foreach (var x in list)
			{
				SetSelectedValue(x);
			}
		}

        /// <summary>
        /// Without an argument, finds the item whose Value equals the element's SelectedValue and
        /// forces its button on; if nothing matches, the current button goes back to
        /// SetSelectedButton, which deselects it. With an argument, items match by ToString text,
        /// so the int 3 and the string "3" pick the same item.
        /// </summary>
        void SetSelectedValue(object _val = null)
        {
            MiracleSegmentedControl.SegmentItem item = null;
            if (_val == null)
            {
                if (items.Count > 0 && (item = items.FirstOrDefault(t => t.Value.Equals(Element.SelectedValue))) != null)
                {
                    // item.Index is used directly as the position in buttons.
                    SetSelectedButton(buttons[item.Index], true);
                }
                else if (selectedButton != null)
                {
                    SetSelectedButton(selectedButton);
                }
            }
            else
            {
                if (items.Count > 0 && (item = items.FirstOrDefault(t => t.Value.ToString() == _val.ToString())) != null)
                {
                    SetSelectedButton(buttons[item.Index], true);
                }
            }
        }

        /// <summary>
        /// Used while the element has no laid-out width. WidthRequest becomes the widest item text
        /// plus 10, times the buttons per row (every button when ButtonsPerRow is 0). Example:
        /// widest text 60 with 3 per row gives 70 × 3 = 210.
        /// </summary>
        void SetWidth()
		{
			var control = Element;
			if (control != null && control.Width <= 0)
			{
				float calculatedWidth = 0;
				foreach (var i in items)
				{
					float fltWidth = (float)i.Display.StringSize(Element.Font.ToUIFont()).Width;
                    float iWidthAdj = fltWidth + 10;
                    calculatedWidth = iWidthAdj > calculatedWidth ? iWidthAdj : calculatedWidth;
				}
				int iNumOfButtonsPerRow = control.ButtonsPerRow > 0 ? control.ButtonsPerRow : buttons.Count;
				control.WidthRequest = calculatedWidth * iNumOfButtonsPerRow;
				if (control.Height <= 0)
				{
					AdjustHeight();
				}
			}
        }

        /// <summary>
        /// Once width and height are both known, places buttons on a grid. Column width is Width
        /// divided by ButtonsPerRow capped at the button count (every button when 0), and row
        /// height is the height divided by the row count. Example: Width 300, height 80, 5 buttons,
        /// 3 per row give columns of 100 and ceil(5/3) = 2 rows of 40, so buttons 4 and 5 sit at y
        /// = 40.
        /// </summary>
        void SetSize()
        {
            if (Control != null && Element != null)
            {
                MiracleSegmentedControl view = Element;

                if (view.Width > 0 && (view.HeightRequest > 0 || view.Height > 0))
                {
                    double controlHeight = view.Height > 0 ? view.Height : view.HeightRequest;
                    float itemWidth = (float)view.Width / (Element.ButtonsPerRow == 0 ? buttons.Count : Element.ButtonsPerRow < buttons.Count ? Element.ButtonsPerRow : buttons.Count);
                    float x = 0;
                    float y = 0;
                    float itemheight = (float)controlHeight / (Element.ButtonsPerRow == 0 ? 1 : (float)Math.Ceiling((float)items.Count / Element.ButtonsPerRow));
                    int rows = 0;
                    foreach (var b in buttons)
                    {
                        b.Frame = new CGRect(x, y, itemWidth, itemheight);
                        x += itemWidth;
                        rows++;
                        // With ButtonsPerRow 0 the counter never matches after incrementing, so
                        // every button stays on the first row.
                        if (rows == Element.ButtonsPerRow)
                        {
                            x = 0;
                            rows = 0;
                            y += itemheight;
                        }
                    }
                }
				else if (view.Width <= 0)
				{
					// With no width yet, a width is requested from the text so that a later Width
					// change can lay the buttons out.
					SetWidth();
				}
            }
        }

        /// <summary>
        /// Runs only when a width is known and no HeightRequest is set. It measures each item's
        /// wrapped text at the column width, multiplies by the row count and raises HeightRequest
        /// to the tallest result, after which later calls leave the height alone. Example: width
        /// 300, 3 per row and 5 buttons give columns of 100 and 2 rows, so text 17 tall yields
        /// (17+10) × 2 = 54.
        /// </summary>
        void AdjustHeight()
		{
			if (Element != null)
			{
				MiracleSegmentedControl view = Element;
				var parentWidth = view.Width > 0 ? view.Width : view.WidthRequest;
				if (parentWidth > 0 && view.HeightRequest <= 0)
				{
					int iNumOfButtonsPerRow = view.ButtonsPerRow > 0 ? view.ButtonsPerRow : buttons.Count;
					int iNumOfRowsPerButtonCount = view.ButtonsPerRow > 0 ? (int)Math.Ceiling((float)buttons.Count / view.ButtonsPerRow) : 1;
					foreach (var i in items)
					{
						var fltHeight = MeasureTextSize(i.Display, parentWidth / iNumOfButtonsPerRow, view.Font.ToUIFont()) * iNumOfRowsPerButtonCount;
						if (view.HeightRequest < fltHeight)
							view.HeightRequest = fltHeight;
					}
				}
			}
		}

        /// <summary>
        /// Returns the height of the text wrapped to the given width with unbounded height, plus 10
        /// points of padding.
        /// </summary>
        public double MeasureTextSize(string text, double width, UIFont font)
        {
            var nsString = new NSString(text);

            var constraintSize = new SizeF((float)width, float.MaxValue);
            // UsesLineFragmentOrigin makes the bounding rect cover every wrapped line rather than
            // a single line.
            var option = NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.UsesLineFragmentOrigin;
            var attributes = new UIStringAttributes { Font = font };

            var boundingRect = nsString.GetBoundingRect(constraintSize, option, attributes, null);
            var size = boundingRect.Size;

            return size.Height + 10;
        }

        /// <summary>
        /// Skips the default font. Bold takes precedence over italic, and the face is looked up by
        /// the family name with spaces removed plus "-Bold" or "-Italic". If no such face exists,
        /// the system font at the requested size (or the label size) is used instead of the family.
        /// </summary>
        private void SetFont()
		{
			if (Control != null && Element != null)
			{
				MiracleSegmentedControl view = Element;

				foreach (var button in buttons)
				{
                    if (view.Font != Xamarin.Forms.Font.Default)
                    {
                        UIFont font = view.Font.ToUIFont();

                        if (view.Font.FontAttributes.HasFlag(FontAttributes.Bold))
                        {
                            font = UIFont.FromName(font.FamilyName.Replace(" ", "") + "-Bold", font.PointSize);
                        }
                        else if (view.Font.FontAttributes.HasFlag(FontAttributes.Italic))
                        {
                            font = UIFont.FromName(font.FamilyName.Replace(" ", "") + "-Italic", font.PointSize);
						}

                        if (font == null)
                            font = UIFont.SystemFontOfSize(view.Font.FontSize > 0 ? (float)view.Font.FontSize : UIFont.LabelFontSize);
                        button.Font = font;
                    }
				}
			}
		}

        /// <summary>
        /// Reapplies text and background colours to every unselected button, leaving a property
        /// alone when it is the default colour.
        /// </summary>
        private void SetColor()
        {
            if (Control != null && Element != null)
            {
                MiracleSegmentedControl view = Element;

                foreach (var button in buttons)
                {
                    if (button != selectedButton)
                    {
                        if (view.TextColor != Xamarin.Forms.Color.Default)
                            button.SetTitleColor(view.TextColor.ToUIColor(), UIControlState.Normal);

                        if (view.BackgroundColor != Xamarin.Forms.Color.Default)
                            button.BackgroundColor = view.BackgroundColor.ToUIColor();


                    }
                }
            }
        }

        /// <summary>
        /// Acts only when both SelectedColors and SelectedTextColors have entries: it recolours the
        /// current selection and draws the container border.
        /// </summary>
        private void SetSelectedColor()
        {
            if (Control != null && Element != null)
            {
                MiracleSegmentedControl view = Element;
                if (view.SelectedColors.Count > 0 && view.SelectedTextColors.Count > 0)
                {

                    if (selectedButton != null)
                    {
                        SetSelectedColorToButton(selectedButton);
                    }

                    SetBorder();
                }
            }
        }

        void SetBorder()
        {
            if (Element != null)
            {
                container.Layer.BorderWidth = 1;
                // The container border always follows TextColor, not the selected colours.
                container.Layer.BorderColor = Element.TextColor.ToCGColor();
            }
        }

        /// <summary>
        /// Refills items from the element, detaches every button and clears the selection state.
        /// Because buttons is emptied first, a new button is created for each item.
        /// </summary>
        private void SetItems()
        {
			Element.GetItems(items);

			foreach (var b in buttons)
			{
				b.RemoveFromSuperview();
			}
			buttons.Clear();
			selectedButtons.Clear();
			selectedButton = null;

			if (Element != null)
            {
                if (items != null && items.Count > 0)
                {
                    int i = 0;
                    foreach (var item in items)
                    {
                        if (i == buttons.Count)
                            AddNewButton();
                        var button = buttons[i];
                        if (Element.AutoSelectFirst && i == 0)
                            SetSelectedButton(button);
                        button.SetTitle(item.Display, UIControlState.Normal);
                        button.BackgroundColor = Element.BackgroundColor.ToUIColor();
                        button.SetTitleColor(Element.TextColor.ToUIColor(), UIControlState.Normal);

                        i++;
                    }

                    while (i < buttons.Count)
                    {
                        var button = buttons[buttons.Count];
                        buttons.Remove(button);

                        button.RemoveFromSuperview();

                        if (selectedButton == button)
                        {
                            selectedButton = null;
                            Element.SelectedValue = null;
                        }
                    }

                    // Applies the element's bound selection to the freshly built buttons.
                    if (Element.MultiSelect)
                        SetSelectedValues();
                    else
                        SetSelectedValue();
                }
            }
        }

        /// <summary>
        /// Maps Start, Center and End to left, center and right; any other value fills the button.
        /// </summary>
        private UIControlContentHorizontalAlignment GetXAlignment(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Start:
                    return UIControlContentHorizontalAlignment.Left;
                case TextAlignment.Center:
                    return UIControlContentHorizontalAlignment.Center;
                case TextAlignment.End:
                    return UIControlContentHorizontalAlignment.Right;
                default:
                    return UIControlContentHorizontalAlignment.Fill;
            }
        }

        private UIControlContentVerticalAlignment GetYAlignment(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Start:
                    return UIControlContentVerticalAlignment.Top;
                case TextAlignment.Center:
                    return UIControlContentVerticalAlignment.Center;
                case TextAlignment.End:
                    return UIControlContentVerticalAlignment.Bottom;
                default:
                    return UIControlContentVerticalAlignment.Fill;
            }
        }

        /// <summary>
        /// Builds a word-wrapping button with the element's alignment, a thin border in the text
        /// colour and the element's enabled state, and wires taps to selection. Appending it to
        /// buttons keeps its index equal to the next item's.
        /// </summary>
        private void AddNewButton()
        {
            var view = Element;

            UIButton newButton = new UIButton();
            newButton.HorizontalAlignment = GetXAlignment(view.XAlign);
            newButton.VerticalAlignment = GetYAlignment(view.YAlign);
            newButton.TouchUpInside += btn_TouchUpInside;
            newButton.TitleLabel.Font = Font.SystemFontOfSize(12).ToUIFont();
            newButton.LineBreakMode = UILineBreakMode.WordWrap;

            buttons.Add(newButton);
            container.AddSubview(newButton);
            newButton.Layer.BorderColor = Element.TextColor.ToCGColor();
            newButton.Layer.BorderWidth = 0.5f;
            newButton.Enabled = view.IsEnabled;
        }

        void btn_TouchUpInside(object sender, EventArgs e)
        {
            SetSelectedButton(sender as UIButton);
        }

        /// <summary>
        /// In multi-select mode, the button's normal colours are restored if it was already
        /// selected; in single-select mode, the previous selection's are. The button is then
        /// selected if it is unselected, nothing is selected, or force is set. Otherwise it is
        /// removed, and selectedButton falls back to the last remaining selection or to null.
        /// SelectedValue and SelectedValues are written back in both cases.
        /// </summary>
        void SetSelectedButton(UIButton button, bool force = false)
        {
            if (Element != null)
            {
				if (bUpdating)
					return;
                if (Element.MultiSelect)
                {
						if (selectedButtons.IndexOf(button) >= 0)
						{
							button.BackgroundColor = Element.BackgroundColor.ToUIColor();
							button.SetTitleColor(Element.TextColor.ToUIColor(), UIControlState.Normal);
						}
                }
				else if (selectedButton != null)
				{
					selectedButton.BackgroundColor = Element.BackgroundColor.ToUIColor();
					selectedButton.SetTitleColor(Element.TextColor.ToUIColor(), UIControlState.Normal);
				}

				// Must be set before the element properties below are written, since each write
				// reaches this method again through OnElementPropertyChanged.
				bUpdating = true;

				// force lets SetSelectedValue select a value whose button is already selected
				// without toggling it off.
				if ((selectedButtons.IndexOf(button) < 0 || selectedButton == null) || force)
                {
                    selectedButton = button;
					Element.SelectedValue = items[buttons.IndexOf(selectedButton)].Value;
                    if (!Element.MultiSelect)
                        selectedButtons.RemoveAll();
					if (!selectedButtons.Contains(button))
					{
						selectedButtons.Add(button);
						Element.SelectedValues = ButtonsToValue();
					}
                    SetSelectedColorToButton(selectedButton);
                }
                else
                {
					if (selectedButtons.Contains(button))
						selectedButtons.Remove(button);
					if (!Element.MultiSelect)
						selectedButtons.RemoveAll();
                    if (selectedButtons.Count == 0)
                    {
                        selectedButton = null;
						Element.SelectedValue = null;
						Element.SelectedValues = null;
                    }
                    else
                    {
                        // The most recently added remaining selection becomes the current one.
                        selectedButton = selectedButtons.Last();
                        Element.SelectedValue = items[buttons.IndexOf(selectedButton)].Value;
						Element.SelectedValues = ButtonsToValue();
					}
                }

				bUpdating = false;
            }
        }
        /// <summary>
        /// Picks colours by button index from SelectedColors and SelectedTextColors, falling back
        /// to entry 0 when the list is shorter. Example: with two colours, button 1 uses colour 1
        /// and button 3 uses colour 0.
        /// </summary>
        private void SetSelectedColorToButton(UIButton button)
        {
            if (Element != null)
            {
                if (Element.SelectedColors.Count > 0 && Element.SelectedTextColors.Count > 0)
                {
                    int index = buttons.IndexOf(button);
                    var bgClr = Element.SelectedColors[index < Element.SelectedColors.Count ? index : 0];
                    var ftClr = Element.SelectedTextColors[index < Element.SelectedTextColors.Count ? index : 0];
                    button.BackgroundColor = bgClr.ToUIColor();
                    button.SetTitleColor(ftClr.ToUIColor(), UIControlState.Normal);
                }
            }
        }

		/// <summary>
		/// Converts selectedButtons to their item values in selection order through the
		/// buttons/items index alignment.
		/// </summary>
		private List<object> ButtonsToValue()
		{
			var list = new List<object>();
			foreach (var t in selectedButtons)
				list.Add(items[buttons.IndexOf(t)].Value);
			return list;
		}
    }
}
