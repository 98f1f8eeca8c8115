/*
 * Shows a horizontally scrolling strip of segments, one per string in values, for lists too wide
 * to fit on screen. ViewDidLoad builds a UISegmentedControl inside a UIScrollView.
 * ViewWillLayoutSubviews sizes the control, applies the colours and sets the scrollable content
 * size. Whenever a segment is chosen, by tap or through SelectedIndex or SelectedValue,
 * ScrollToSegment centres it in the visible area, clamped to the content edges. Taps are reported
 * through ItemSelected. The setters have no effect before the view has loaded.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using CoreGraphics;
using BraraTor.iOS.UI.Renderers.Support.Picker;

namespace BraraTor.iOS.UI.Renderers.Support.Picker
{
    public class UIScrollableSegmentedController :  UIViewController
    {
        /// <summary>
        /// Segment titles in display order, so an index into this list equals the segment index.
        /// </summary>
        List<string> values;
        public event EventHandler<SelectionChangedEventArgs> ItemSelected;
        UIScrollView scrollView;
        UISegmentedControl segmented;

        /// <summary>
        /// The colour properties are read on every layout pass, so changes made after load show at
        /// the next layout.
        /// </summary>
        public UIColor ButtonColor { get; set; }

        public UIColor SelectedBackgroundColor { get; set; }

        public UIColor SelectedTextColor { get; set; }

        public UIColor TextColor { get; set; }

        protected override void Dispose(bool disposing)
        {
            segmented?.Dispose();
            scrollView?.Dispose();
            base.Dispose(disposing);
        }

        public int SelectedIndex
        {
            get
            {
                // Returns 0 before the view has loaded, even though nothing is selected yet.
                if (segmented != null)
                    return (int)segmented.SelectedSegment;
                else
                    return 0;
            }
            set
            {
                SelectSegmentAt(value);
            }
        }

        public string SelectedValue
        {
            get
            {
                // Returns null both before load and when no segment is selected, that is when
                // SelectedSegment is -1.
                if (segmented != null && segmented.SelectedSegment >= 0)
                    return values[(int)segmented.SelectedSegment];
                else
                    return null;
            }
            set
            {
                // A value not in the list gives -1, which deselects every segment. ScrollToSegment
                // then reads -1 and does not scroll.
                SelectSegmentAt(values.IndexOf(value));
            }
        }

        void SelectSegmentAt(int index)
        {
            if (segmented != null)
            {
                segmented.SelectedSegment = index;
                ScrollToSegment(index);
            }
        }

        /// <summary>
        /// With no argument the currently selected segment is used. A negative index means there is
        /// nothing to scroll to.
        /// </summary>
        private void ScrollToSegment(int index = -1)
        {
            if (index == -1)
                index = (int)segmented.SelectedSegment;
            if (index < 0)
                return;
            var frame = GetSegmentFrame(index);
            // no better way to get this.
            // leaving this static may create problem as the locations may vary from one device to another when
            // we decide to port for other forms of screen devices.
            var destOffset = frame.X + frame.Width / 2 - scrollView.Frame.Width / 2;
            // The offset centres the segment and is then clamped to the range from 0 to content
            // width minus visible width. A segment at x 300 with width 80 in a 320-wide view gives
            // 300+40-160 = 180. With a content width of 400 the maximum is 80, so the strip
            // scrolls to 80.
            if (destOffset < 0)
                destOffset = 0;
            else if (destOffset > scrollView.ContentSize.Width - scrollView.Frame.Width)
                destOffset = scrollView.ContentSize.Width - scrollView.Frame.Width;
            scrollView.SetContentOffset(new CGPoint(destOffset, 0), true);
        }

        /// <summary>
        /// Finds a segment's frame by collecting the control's internal UISegment subviews and
        /// sorting them by X. After sorting, position n is the nth segment from the left whatever
        /// the subview order.
        /// </summary>
        CGRect GetSegmentFrame(int index)
        {
            List<UIView> views = new List<UIView>();
            foreach (var v in segmented.Subviews)
            {
                if (v.IsKindOfClass(new ObjCRuntime.Class("UISegment")))
                {
                    views.Add(v);
                }
            }
            views.Sort((UIView a, UIView b) =>
            {
                if (a.Frame.X < b.Frame.X)
                {
                    return -1;
                }
                else if (a.Frame.X > b.Frame.X)
                {
                    return 1;
                }
                return 0;
            });
            // The index must be less than the number of segment subviews found.
            return views[index].Frame;
        }

        /// <summary>
        /// Null colours fall back to white segments with black text, and to a black selected
        /// segment with white text.
        /// </summary>
        public UIScrollableSegmentedController(List<string> values, UIColor buttonColor = null, UIColor textColor = null, UIColor selectedBackGroundColor = null, UIColor selectedTextColor = null)
        {
            this.values = values;
            this.ButtonColor = buttonColor == null ? UIColor.White : buttonColor;
            this.TextColor = textColor == null ? UIColor.Black : textColor;
            this.SelectedBackgroundColor = selectedBackGroundColor == null ? UIColor.Black : selectedBackGroundColor;
            this.SelectedTextColor = selectedTextColor == null ? UIColor.White : selectedTextColor;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            scrollView = new UIScrollView();
            segmented = new UISegmentedControl();
            // Clears any existing segments, then appends each value at the end so that segment
            // order matches values.
            segmented.RemoveAllSegments();
            foreach (var item in values)
            {
                segmented.InsertSegment(item, segmented.NumberOfSegments, false);
            }
            // Lets each segment be as wide as its title, which is why the total width can exceed
            // the screen and scrolling is needed.
            segmented.ApportionsSegmentWidthsByContent = true;
            scrollView.AddSubview(segmented);
            View.AddSubview(scrollView);

            segmented.ValueChanged += segmented_ValueChanged;
        }

        private void segmented_ValueChanged(object sender, EventArgs e)
        {
            // When no handler is subscribed nothing happens, not even scrolling.
            if (ItemSelected != null)
            {
                var index = (int)segmented.SelectedSegment;
                if (index >= 0)
                    ScrollToSegment(index);
                // The event sender is the controller's View rather than the segmented control.
                ItemSelected(View, new SelectionChangedEventArgs() { SelectedIndex = index, SelectedValue = values[index] });
            }
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();
            scrollView.Frame = View.Frame;
            // SizeToFit gives the natural width of all the titles. A narrower result is stretched
            // to fill the view so no gap remains.
            segmented.SizeToFit();
            var frame = segmented.Frame;
            if (frame.Width < View.Frame.Width)
            {
                frame = View.Frame;
            }
            else
            {
                // no way from within the renderer to calculate the full size.
                // have to fake here as the frames size is much lesser when calccuated from here.
                frame.Width = frame.Width * 1.2f;
            }
            // The control always takes the full view height. A natural width of 500 in a 320-wide
            // view becomes 600 wide and view-height tall.
            frame.Height = View.Frame.Height;
            segmented.Frame = frame;
            segmented.ApportionsSegmentWidthsByContent = true;
            segmented.BackgroundColor = ButtonColor;
            // TintColor colours the selected segment, so it carries SelectedBackgroundColor while
            // BackgroundColor paints the rest.
            segmented.TintColor = SelectedBackgroundColor;
            var normalAttributes = new UITextAttributes();
            normalAttributes.TextColor = TextColor;
            segmented.SetTitleTextAttributes(normalAttributes, UIControlState.Normal);
            var selectedAttributes = new UITextAttributes();
            selectedAttributes.TextColor = SelectedTextColor;
            segmented.SetTitleTextAttributes(selectedAttributes, UIControlState.Selected);
            // The content size equals the control's frame, which gives a scroll range of control
            // width minus view width.
            scrollView.ContentSize = segmented.Frame.Size;
            // Re-centres the current selection after each layout, so a selection made before
            // sizing still ends up visible.
            ScrollToSegment();

            // tell all superviews that they should let their subviews handle touches
            var v = View.Superview;
            while (v != null)
            {
                v.UserInteractionEnabled = true;
                v = v.Superview;
            }
        }

    }
}
