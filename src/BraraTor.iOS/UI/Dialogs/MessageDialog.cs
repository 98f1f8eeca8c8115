/*
 * Shows a message overlay: a translucent black view with a centred container holding a
 * word-wrapped message and up to two buttons. Constructor values are only stored; the subviews are
 * built in ViewDidLoad. AdjustSize recomputes every frame on load, on each layout pass and after
 * UpdateValues. Tapping a button records DialogResult, starts a fade-out and raises OnHide with
 * the result. A null button text hides that button, and the title is accepted but discarded.
 */
using CoreGraphics;
using Foundation;
using System;
using UIKit;

namespace BraraTor.iOS.UI.Dialogs
{
    public class MessageDialog : UIViewController
    {
        UILabel messageLabel;
        UIButton btnOk;
        UIButton btnCancel;
        UIView container;
        CGRect frame;

        /// <summary>
        /// The subviews are null if the view never loaded, hence the null-conditional calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            messageLabel?.Dispose();
            btnOk?.Dispose();
            btnCancel?.Dispose();
            container?.Dispose();

            base.Dispose(disposing);
        }

        public MessageDialog(CGRect frame, String title = "", String message = "", string positiveButtonText = "Ok", string negativeButtonText = "Cancel")
        {
            this.frame = frame;
            this.title = title;
            this.message = message;
            this.positiveButtonText = positiveButtonText;
            this.negativeButtonText = negativeButtonText;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            this.View.Frame = frame;
            View.BackgroundColor = UIColor.Black;
            // Alpha on the root view also applies to the container and buttons, so the whole
            // dialog is drawn at 75% opacity.
            this.View.Alpha = 0.75f;
            this.View.AutoresizingMask = (UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth);

            container = new UIView();
            container.BackgroundColor = UIColor.Black;

            messageLabel = new UILabel();
            messageLabel.BackgroundColor = UIColor.Clear;
            messageLabel.TextColor = UIColor.White;
            messageLabel.TextAlignment = UITextAlignment.Center;
            messageLabel.LineBreakMode = UILineBreakMode.WordWrap;
            messageLabel.Lines = 0;
            messageLabel.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin |
                                            UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
            container.AddSubview(messageLabel);

            btnOk = new UIButton();
            btnOk.Opaque = true;
            btnOk.BackgroundColor = UIColor.Gray;
            btnOk.SetTitle(positiveButtonText, UIControlState.Normal);
            btnOk.AutoresizingMask = UIViewAutoresizing.None;
            // A hidden button changes the layout chosen in AdjustSize: the remaining button is
            // centred.
            btnOk.Hidden = (positiveButtonText == null);
            // TouchDown fires as soon as the finger lands, not on release.
            btnOk.TouchDown += btnOk_TouchDown;
            container.AddSubview(btnOk);

            btnCancel = new UIButton();
            btnCancel.Opaque = true;
            btnCancel.BackgroundColor = UIColor.Gray;
            btnCancel.SetTitle(negativeButtonText, UIControlState.Normal);
            btnCancel.AutoresizingMask = UIViewAutoresizing.None;
            btnCancel.Hidden = (negativeButtonText == null);
            btnCancel.TouchDown += btnCancel_TouchDown;
            container.AddSubview(btnCancel);

            View.AddSubview(container);

            // The Message setter needs messageLabel, so the stored text is applied only after the
            // label exists. Before ViewDidLoad, setting Message does nothing and reading it
            // returns null.
            Message = message;
            Title = title;

            AdjustSize(frame);
        }

        /// <summary>
        /// The setter drops the value and the getter returns null, so no title is ever displayed.
        /// </summary>
        public String Title
        {
            set { } 
            get { return null; }
        }

        public String Message
        {
            set 
            {
                if (messageLabel != null) messageLabel.Text = value;
            }
            get
            {
                if (messageLabel != null) return messageLabel.Text; else return null;
            }
        }

        private bool dialogResult = false;

        public bool DialogResult
        {
            get { return dialogResult; }
        }

        String title = "";
        String message = "";
        string positiveButtonText = "Ok";
        string negativeButtonText = "Cancel";

        void btnOk_TouchDown(object sender, EventArgs e)
        {
            dialogResult = true;
            Hide(dialogResult);
        }

        void btnCancel_TouchDown(object sender, EventArgs e)
        {
            dialogResult = false;
            Hide(dialogResult);
        }

        /// <summary>
        /// Does nothing until the view has loaded and btnOk exists. Unlike the constructor default,
        /// negativeButtonTitle defaults to null, which hides the cancel button.
        /// </summary>
        public void UpdateValues(String title = "", String message = "", string positiveButtonTitle = "Ok", string negativeButtonTitle = null)
        {
            if (btnOk != null)
            {
                Title = title;
                Message = message;
                btnOk.SetTitle(positiveButtonTitle, UIControlState.Normal);
                btnOk.Hidden = (positiveButtonTitle == null);
                btnCancel.SetTitle(negativeButtonTitle, UIControlState.Normal);
                btnCancel.Hidden = (negativeButtonTitle == null);

                AdjustSize(View.Frame);
            }
        }

        public nfloat ResizeHeigthWithText(UILabel label, nfloat width, nfloat maxHeight)
        {
            // Measures the label's text in its font, wrapping at width and capped at maxHeight.
            // Null text is measured as empty.
            var size = ((NSString)(label.Text ?? "")).StringSize(label.Font, new CGSize(width, maxHeight), UILineBreakMode.WordWrap);
            return size.Height;
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();

            AdjustSize(View.Frame);
        }

        void AdjustSize(CGRect frame)
        {
            nfloat padding = 10;
            nfloat btnHeight = 30;

            // For example, with a 320x480 frame: the container is 300 wide, and the text is
            // measured 280 wide with at most 430 high. A 20-high message gives a 50-high message
            // area, a 100-high container at (10, 190), and buttons 150 wide at y 50.
            nfloat containerWidth = frame.Width - 20;
            nfloat messageRealHeight = ResizeHeigthWithText(messageLabel, containerWidth - padding * 2, frame.Height - padding * 2 - btnHeight);

            nfloat messageWidth = frame.Width - 20 - padding * 2;
            nfloat messageHeight = messageRealHeight;
            nfloat btnWidth = ((containerWidth - padding * 2) / 2) + padding;

            nfloat screenCenterX = frame.Width / 2;
            nfloat screenCenterY = frame.Height / 2;

            // The message area is twice the text height, but at least 50. The buttons are placed
            // at that height, directly below it.
            nfloat container2ndHeight = (messageHeight * 2 < 50 ? 50 : messageHeight * 2);
            nfloat containerHeight = (padding * 2) + container2ndHeight + btnHeight;

            nfloat containerX = screenCenterX - containerWidth / 2;
            nfloat containerY = screenCenterY - containerHeight / 2;

            container.Frame = new CGRect(containerX, containerY, containerWidth, containerHeight);
            messageLabel.Frame = new CGRect(padding, padding, messageWidth, messageHeight);

            // With both buttons visible they sit on either side of the centre line. With one
            // visible it is centred. With neither visible no button frame changes.
            if (!btnOk.Hidden && !btnCancel.Hidden)
            {
                btnOk.Frame = new CGRect(containerWidth / 2 - btnWidth - padding / 2, container2ndHeight, btnWidth, btnHeight);
                btnCancel.Frame = new CGRect(containerWidth / 2 + padding / 2, container2ndHeight, btnWidth, btnHeight);
            }
            else if (!btnOk.Hidden)
            {
                btnOk.Frame = new CGRect(containerWidth / 2 - btnWidth / 2, container2ndHeight, btnWidth, btnHeight);
            }
            else if (!btnCancel.Hidden)
            {
                btnCancel.Frame = new CGRect(containerWidth / 2 - btnWidth / 2, container2ndHeight, btnWidth, btnHeight);
            }
        }

        public event Action<Boolean> OnHide;

        public void Hide(Boolean result)
        {
            // OnHide fires immediately, before the fade finishes. The completion only removes the
            // view from its superview; the controller itself is not dismissed or disposed here.
            UIView.Animate(0.5, () =>
            {
                View.Alpha = 0;
            }, () =>
            {
                View.RemoveFromSuperview();
            });

            if (OnHide != null) OnHide(result);
        }
    }
}
