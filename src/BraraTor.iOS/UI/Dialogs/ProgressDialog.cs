/*
 * A full-frame translucent overlay that shows either an animating spinner or a progress bar, with
 * a one-line message below. All subviews are created and placed once in the constructor around the
 * frame's centre. Their flexible margins keep them centred when the overlay resizes. UpdateValues
 * and the Progress setter switch between the two modes. Hide fades the overlay out, removes it,
 * then disposes the subviews.
 */
using CoreGraphics;
using System;
using UIKit;

namespace BraraTor.iOS.UI.Dialogs
{
    public class ProgressDialog : UIView
    {
        UIActivityIndicatorView activitySpinner;
        UIProgressView progressBar;
        UILabel loadingLabel;

        public ProgressDialog(CGRect frame, String title = "", String message = "", Single progress = -1f) : base(frame)
        {
            BackgroundColor = UIColor.Black;
            Alpha = 0.75f;
            AutoresizingMask = (UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth);

            nfloat labelHeight = 22;
            nfloat labelWidth = frame.Width - 20;

            nfloat progressWidth = frame.Width * 0.6f;

            nfloat centerX = frame.Width / 2;
            nfloat centerY = frame.Height / 2;

            //Create the activity indicator
            //Center the spinner on the page
            activitySpinner = new UIActivityIndicatorView(UIActivityIndicatorViewStyle.WhiteLarge);
            // The spinner's bottom edge sits 20 points above the centre. With a 480-high frame,
            // centerY is 240 and the spinner ends at 220.
            activitySpinner.Frame = new CGRect(centerX - activitySpinner.Frame.Width / 2, centerY - activitySpinner.Frame.Height - 20,
                                               activitySpinner.Frame.Width, activitySpinner.Frame.Height);
            activitySpinner.AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;

            //Add the spinner to the page
            AddSubview(activitySpinner);

            // The bar spans 60% of the width, vertically centred on the frame, and stays hidden
            // until a non-negative progress is set.
            progressBar = new UIProgressView()
            {
                Frame = new CGRect(centerX - progressWidth / 2, centerY - 10, progressWidth, 20),
                AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin,
                Hidden = true,
            };
            AddSubview(progressBar);

            //Create the text label
            loadingLabel = new UILabel(new CGRect(centerX - labelWidth / 2, centerY + 20, labelWidth, labelHeight))
            {
                BackgroundColor = UIColor.Clear,
                TextColor = UIColor.White,
                TextAlignment = UITextAlignment.Center,
                AutoresizingMask = UIViewAutoresizing.FlexibleLeftMargin | UIViewAutoresizing.FlexibleRightMargin |
                                   UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin
            };

            //Add the label to the page
            AddSubview(loadingLabel);

            // The default progress of -1 starts in spinner mode.
            UpdateValues(title, message, progress);
        }

        public String Title
        {
            set { } 
            get { return null; }
        }

        public String Message
        {
            set
            {
                if (loadingLabel != null) loadingLabel.Text = value;
            }
            get
            {
                if (loadingLabel != null) return loadingLabel.Text; else return null;
            }
        }

        public void UpdateValues(String title = "", String message = "", Single progress = -1f)
        {
            this.Title = title;
            this.Message = message;
            this.Progress = progress;
        }

        public event Action OnHide;

        /// <summary>
        /// A negative value selects indeterminate mode: the spinner animates while the bar is reset
        /// to 0 and hidden. Zero or above stops and hides the spinner and shows the bar at that
        /// value. The property has no getter.
        /// </summary>
        public Single Progress
        {
            set {
                if (value >= 0)
                {
                    activitySpinner.StopAnimating();
                    activitySpinner.Hidden = true;
                    progressBar.Progress = value;
                    progressBar.Hidden = false;
                }
                else
                {
                    activitySpinner.StartAnimating();
                    activitySpinner.Hidden = false;
                    progressBar.Progress = 0f;
                    progressBar.Hidden = true;
                }
            }
        }

        /// <summary>
        /// OnHide is raised before the fade ends. After the completion, the subview fields are
        /// null, so calling UpdateValues or setting Progress would dereference the null spinner.
        /// </summary>
        public void Hide()
        {
            UIView.Animate(0.5, () =>
            {
                Alpha = 0;
            }, () =>
            {
                RemoveFromSuperview();
                activitySpinner.Dispose();
                activitySpinner = null;
                progressBar.Dispose();
                progressBar = null;
                loadingLabel.Dispose();
                loadingLabel = null;
            });

            if (OnHide != null) OnHide();
        }
    }
}
