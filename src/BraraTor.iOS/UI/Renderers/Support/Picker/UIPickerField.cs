/*
 * Provides a read-only text field whose keyboard is replaced by a single-column picker of the
 * given strings, with a Done button above it. The field, the nested PickerViewController and the
 * UIPickerFieldModel all share the same values list. Turning the wheel changes nothing by itself.
 * Only Done copies the chosen row into the field text and raises the handler chain, which ends in
 * ItemSelected. When set from code, SelectedValue and SelectedIndex keep the field text and the
 * picker row in step. SelectedIndex is derived from the text, so it is -1 when the text is not in
 * the list.
 */
using System;
using UIKit;
using System.Collections.Generic;
using CoreGraphics;
using BraraTor.iOS.UI.Renderers.Support.Picker;

namespace BraraTor.iOS.UI.Renderers.Support.Picker
{

    /// <summary>
    /// Carries the chosen row number and its string to ItemSelected subscribers, and is also used
    /// by UIScrollableSegmentedController.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public int SelectedIndex { get; set; }
        public string SelectedValue { get; set; }
    }


    public class UIPickerField : UITextField
    {

        public event EventHandler<SelectionChangedEventArgs> ItemSelected;

        public bool LiveSelectionMode { get; set; }

        PickerViewController pickerPopup;

        private IList<string> values;

        protected override void Dispose(bool disposing)
        {
            pickerPopup.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reading returns the field text. Writing moves the picker row to the value's position in
        /// the list and then shows the value in the field.
        /// </summary>
        public string SelectedValue
        {
            get { return this.Text; }
            set
            {
                if (pickerPopup != null && values.Count >0)
                    pickerPopup.SelectedIndex = values.IndexOf(value);
                this.Text = value;
            }
        }
        public int SelectedIndex
        {
            // Looks the text up in the list, so duplicates resolve to the first match: values
            // {"A","B","A"} with text "A" gives 0.
            get { return values.IndexOf(this.Text); }
            set
            {
                if (pickerPopup != null)
                    pickerPopup.SelectedIndex = value;
                // The index must lie within the list, and the field shows that entry.
                this.Text = values[value];
            }
        }



        #region DatePicker
        public UIPickerField(IList<string> values)
        {
            this.values = values;

            // The lambda forwards Done selections to whoever subscribes to ItemSelected at that
            // moment, so subscribing after construction still works.
            pickerPopup = new PickerViewController(values, this, (object sender, SelectionChangedEventArgs e) =>
            {
                if (ItemSelected != null)
                    ItemSelected(sender, e);
            });

            // Using the picker controller's view as InputView makes it appear in place of the
            // keyboard when the field becomes first responder.
            this.InputView = pickerPopup.View;

            // The first entry is shown at the start, which matches the picker's default row 0. An
            // empty list leaves the text unchanged.
            if (values.Count > 0)
                this.Text = values[0];
        }
        #endregion

        /// <summary>
        /// Returning false blocks every typed or pasted edit, so the text can only change through
        /// the picker or the setters.
        /// </summary>
        public override bool ShouldChangeTextInRange(UITextRange inRange, string replacementText)
        {
            return false;
        }
        /// <summary>
        /// Returning false for every selector suppresses the edit menu actions such as copy and
        /// paste.
        /// </summary>
        public override bool CanPerform(ObjCRuntime.Selector action, Foundation.NSObject withSender)
        {
            return false;
        }
        class PickerViewController : UIViewController
        {
            IList<string> values;
            UIPickerView picker;
            UIPickerFieldModel pickerModel;
            UIButton doneButton;
            UITextField field;
            EventHandler<SelectionChangedEventArgs> handler;
            int selectedIndex;

            /// <summary>
            /// This property is write-only. Before ViewDidLoad the picker does not exist yet, so
            /// the index is only stored, and it is applied when the picker is created.
            /// </summary>
            public int SelectedIndex
            {
                set
                {
                    if (picker != null)
                        picker.Select(value, 0, false);
                    this.selectedIndex = value;
                }
            }

            public PickerViewController(IList<string> values, UITextField field, EventHandler<SelectionChangedEventArgs> handler)
            {
                this.values = values;
                this.field = field;
                this.handler = handler;
            }

            public override void ViewDidLoad()
            {
                base.ViewDidLoad();
                picker = new UIPickerView();
                pickerModel = new UIPickerFieldModel(values, field, (object sender, SelectionChangedEventArgs e) =>
                {
                    if (handler != null)
                        handler(sender, e);
                });
                picker.Model = pickerModel;
                // Applies any index set before the view loaded. Without this step the wheel would
                // always open on row 0.
                picker.Select(selectedIndex, 0, false);


                View.AddSubview(picker);

                doneButton = new UIButton();

                doneButton.SetTitle("Done", UIControlState.Normal);
                doneButton.SetTitle("Done", UIControlState.Highlighted);
                doneButton.SetTitleColor(UIColor.Black, UIControlState.Normal);
                doneButton.SetTitleColor(UIColor.Gray, UIControlState.Highlighted);
                View.AddSubview(doneButton);
                // Done is the only place that commits a choice. It hides the picker first, then
                // writes the text and notifies the handler.
                doneButton.AddTarget((object sender, EventArgs e) =>
                {
                    field.ResignFirstResponder();

                    int selectedIndex = (int)picker.SelectedRowInComponent(0);
                    // The picker reports -1 when it has no rows, so with an empty list Done closes
                    // the picker without changing anything.
                    if (selectedIndex < 0)
                        return;
                    field.Text = values[selectedIndex];

                    if (handler != null)
                    {
                        handler(this, new SelectionChangedEventArgs() { SelectedValue = field.Text, SelectedIndex = selectedIndex });
                    }
                }, UIControlEvent.TouchUpInside);
            }

            /// <summary>
            /// Drops the subview references so that a later ViewDidLoad builds new ones.
            /// </summary>
            public override void ViewDidUnload()
            {
                base.ViewDidUnload();
                picker = null;
                doneButton = null;
            }

            public override void ViewDidAppear(bool animated)
            {
                base.ViewDidAppear(animated);
            }

            public override void ViewWillLayoutSubviews()
            {
                base.ViewWillLayoutSubviews();
                var bounds = View.Frame;
                // The Done button is a 100 by 50 strip centred at the top, and the picker fills
                // the rest. For a 320-wide view the button sits at x 110 and the picker starts at
                // y 50.
                picker.Frame = new CGRect(0, 50, bounds.Width, bounds.Height - 50);
                doneButton.Frame = new CGRect(bounds.Width / 2 - 50, 0, 100, 50);
            }
        }

        /// <summary>
        /// Supplies the picker with one component whose rows are the list entries, each 40 points
        /// high.
        /// </summary>
        class UIPickerFieldModel : UIPickerViewModel
        {
            IList<string> values;
            UITextField field;
            EventHandler<SelectionChangedEventArgs> handler;

            public UIPickerFieldModel(IList<string> values, UITextField field, EventHandler<SelectionChangedEventArgs> handler)
            {
                this.values = values;
                this.field = field;
                this.handler = handler;
            }

            public override nint GetComponentCount(UIPickerView picker)
            {
                return 1;
            }

            public override nint GetRowsInComponent(UIPickerView picker, nint component)
            {
                return values.Count;
            }

            public override string GetTitle(UIPickerView picker, nint row, nint component)
            {
                return values[(int)row];
            }
            public override nfloat GetRowHeight(UIPickerView picker, nint component)
            {
                return 40f;
            }
            /// <summary>
            /// Left empty, so scrolling the wheel neither edits the field nor raises events; the
            /// Done button does both.
            /// </summary>
            public override void Selected(UIPickerView picker, nint row, nint component)
            {
            }
        }
    }
}
