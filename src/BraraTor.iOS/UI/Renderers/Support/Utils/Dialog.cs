/*
 * Provides an overlay view controller that dims whatever view it is added to. It shows a white
 * rounded panel with a centred title at the top and another controller's view below. showInView
 * adds the dialog's view to a host view and can scale and fade it in. removeAnimate reverses that
 * animation and removes the view when it finishes. Resize lays out the panel, title and hosted
 * view on every layout pass. PopupView must be set before the view loads, because ViewDidLoad adds
 * its view to the panel.
 */
using System;
using CoreGraphics;
using UIKit;

namespace BraraTor.iOS.UI.Renderers.Support.Utils
{
    public class Dialog : UIViewController
    {
        UIView containerView;
        UILabel titleLabel;
        string titleText;
        UIViewController popupView;
        /// <summary>
        /// Counts memory warnings for the log line in DidReceiveMemoryWarning.
        /// </summary>
        int count = 1;
        int titleHeight = 40;
        float borderInsets = 25f;

        public string TitleText
        {
            get { return titleText; }
            set
            {
                // Before the view loads only the stored text changes, and ViewDidLoad copies it
                // into the label.
                if (titleLabel != null)
                    titleLabel.Text = value;
                titleText = value;
            }
        }

        public UIViewController PopupView
        {
            get { return popupView; }
            set
            {
                // Assigning a new controller only changes the reference. After load the panel
                // still holds the view added in ViewDidLoad.
                if (value == popupView)
                {
                    return;
                }
                else
                {
                    popupView = value;
                }
            }
        }

        public Dialog(string title)
        {

            titleText = title;
        }


        public float BorderInsets
        {
            get
            {
                return borderInsets;
            }

            set
            {
                borderInsets = value;
            }
        }

        /// <summary>
        /// The dialog's view is not resized here. Its frame decides the dimmed area and, through
        /// Resize, the panel size.
        /// </summary>
        public void showInView(UIView aView, bool animated)
        {
            aView.AddSubview(this.View);
            if (animated)
            {
                showAnimate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // PopupView is not disposed here.
            containerView?.Dispose();
            titleLabel?.Dispose();

            base.Dispose(disposing);
        }

        public override void ViewDidLoad()
        {
            containerView = new UIView();
            containerView.Layer.CornerRadius = 5;
            containerView.Layer.ShadowOpacity = 0.8f;
            containerView.Layer.ShadowOffset = new CGSize(0, 0);
            containerView.BackgroundColor = UIColor.White;

            titleLabel = new UILabel();
            titleLabel.Text = TitleText;
            titleLabel.TextColor = UIColor.Black;
            titleLabel.TextAlignment = UITextAlignment.Center;

            // A 60 percent black backdrop dims the host view behind the panel.
            View.BackgroundColor = UIColor.Black.ColorWithAlpha(0.6f);


            containerView.AddSubview(titleLabel);

            containerView.AddSubview(PopupView.View);

            View.AddSubview(containerView);

            base.ViewDidLoad();
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();
            Resize();
        }

        void showAnimate()
        {

            // The view starts 30 percent larger and invisible, then shrinks to normal size while
            // fading in over a quarter second.
            this.View.Transform = CGAffineTransform.MakeScale(1.3f, 1.3f);
            this.View.Alpha = 0;
            UIView.Animate(.25, () =>
            {
                this.View.Alpha = 1;
                this.View.Transform = CGAffineTransform.MakeScale(1.0f, 1.0f);

            });

        }

        public void removeAnimate()
        {
            UIView.Animate(
                .25, () =>
                {
                    this.View.Transform = CGAffineTransform.MakeScale(1.3f, 1.3f);
                    this.View.Alpha = 0.0f;
                },
                () =>
                {
                    // Removal waits for the completion callback so the fade-out can be seen.
                    this.View.RemoveFromSuperview();
                }
                );
        }




        public void Resize()
        {
            if (containerView != null)
            {

                // A 320 by 480 view with insets of 25 gives the panel (25, 25, 270, 430), the
                // title (0, 0, 270, 40) and the hosted view (0, 40, 270, 390).
                containerView.Frame = new CGRect(
                    borderInsets, borderInsets,
                    View.Frame.Width - (borderInsets * 2),
                    View.Frame.Height - (borderInsets * 2)
                    );
            }

            if (titleLabel != null)
            {
                titleLabel.Frame =
                    new CGRect(0, 0, containerView.Frame.Width, titleHeight
                               );
            }

            if (PopupView != null)
            {

                PopupView.View.Frame = new CGRect(0, titleHeight,
                    containerView.Frame.Width,
                    containerView.Frame.Height - titleHeight
                    );
            }
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
            // Logs a line with the current count on each warning, then increments the counter.
            System.Console.WriteLine("SignaturePopup" + count++);
        }
    }
}
