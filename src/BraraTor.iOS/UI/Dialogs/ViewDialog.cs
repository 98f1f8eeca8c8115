/*
 * Hosts a Xamarin.Forms View inside a native dialog controller. ViewDidLoad wraps the view in a
 * CustomContentView, creates its iOS renderer, and adds the renderer's native view to a black
 * container above one or two buttons. AdjustSize fits the container to the frame minus 10 points
 * on each side and gives the Forms content the space above the buttons. It runs on load, on every
 * layout pass and after UpdateValues. A button tap records DialogResult and calls Hide, which
 * raises OnHide and fades out before disposing the renderer and container.
 */
using CoreGraphics;
using Foundation;
using BraraTor.iOS.UI;
using System;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Dialogs
{
    public class ViewDialog : UIViewController
    {
        CGRect frame;
        View childView;
        UIView container;
        IVisualElementRenderer renderer;
        UIView nativeView;
        UIButton btnOk;
        UIButton btnCancel;

        bool dialogResult = false;
        String title = "";
        string positiveButtonText = "Ok";
        string negativeButtonText = "Cancel";

        /// <summary>
        /// The parameter defaults "Yes" and "No" replace the field initialisers whenever the
        /// constructor is used.
        /// </summary>
        public ViewDialog(CGRect frame, View view, String title = "", string positiveButtonText = "Yes", string negativeButtonText = "No")
        {
            this.frame = frame;
            this.title = title;
            this.childView = view;
            this.positiveButtonText = positiveButtonText;
            this.negativeButtonText = negativeButtonText;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            this.View.Frame = frame;
            this.View.AutoresizingMask = (UIViewAutoresizing.FlexibleHeight | UIViewAutoresizing.FlexibleWidth);

            container = new UIView();
            container.BackgroundColor = UIColor.Black;

            // With a null view, the dialog contains only the buttons.
            if (childView != null)
            {
                ContentView view = new CustomContentView(childView, frame);
                // The packager's Load attaches renderers for the content's child elements, so the
                // whole Forms tree gets native views.
                renderer = Xamarin.Forms.Platform.iOS.Platform.CreateRenderer(view);
                VisualElementPackager packager = new VisualElementPackager(renderer);
                packager.Load();

                nativeView = renderer.NativeView;
                nativeView.WillMoveToSuperview(container);
                container.AddSubview(nativeView);
                nativeView.MovedToSuperview();
            }

            btnOk = new UIButton();
            btnOk.Opaque = true;
            btnOk.BackgroundColor = UIColor.Gray;
            btnOk.SetTitle(positiveButtonText, UIControlState.Normal);
            btnOk.Hidden = (positiveButtonText == null);
            btnOk.TouchDown += btnOk_TouchDown;
            container.AddSubview(btnOk);

            btnCancel = new UIButton();
            btnCancel.Opaque = true;
            btnCancel.BackgroundColor = UIColor.Gray;
            btnCancel.SetTitle(negativeButtonText, UIControlState.Normal);
            btnCancel.Hidden = (negativeButtonText == null);
            btnCancel.TouchDown += btnCancel_TouchDown;
            container.AddSubview(btnCancel);

            View.AddSubview(container);

            this.Title = title;

            AdjustSize(frame);
        }

        public override void ViewDidUnload()
        {
            base.ViewDidUnload();
            if (nativeView != null) nativeView.RemoveFromSuperview();
        }


        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();

            AdjustSize(View.Frame);
        }

        public String Title
        {
            set { }
            get { return null; }
        }

        public bool DialogResult
        {
            get { return dialogResult; }
        }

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
        /// A null view makes the whole call a no-op, including the button texts. Otherwise the
        /// renderer is reused by swapping the ContentView's content. btnOk must exist, so this
        /// needs ViewDidLoad to have run. negativeButtonTitle defaults to null, which hides cancel.
        /// </summary>
        public void UpdateValues(View view, String title = "", String positiveButtonTitle = "Ok", String negativeButtonTitle = null)
        {
            if (view != null)
            {
                Title = title;
                childView = view;
                if (renderer != null) ((ContentView)renderer.Element).Content = view;
                btnOk.SetTitle(positiveButtonTitle, UIControlState.Normal);
                btnOk.Hidden = (positiveButtonTitle == null);
                btnCancel.SetTitle(negativeButtonTitle, UIControlState.Normal);
                btnCancel.Hidden = (negativeButtonTitle == null);

                AdjustSize(View.Frame);
            }
        }

        /// <summary>
        /// For example, with a 320x480 frame: the container is 300x460 at (10, 10), the native view
        /// is 300x420, the buttons are 135 wide at y 425, OK is at x 10 and Cancel at x 155. With
        /// cancel hidden, OK is centred at x 82.5.
        /// </summary>
        void AdjustSize(CGRect frame)
        {
            nfloat padding = 10;
            nfloat btnHeight = 30;

            nfloat containerWidth = frame.Width - 20;
            nfloat childWidth = frame.Width - 20 - padding * 2;

            nfloat screenCenterX = frame.Width / 2;
            nfloat screenCenterY = frame.Height / 2;

            nfloat containerHeight = frame.Height - 20;

            nfloat containerX = screenCenterX - containerWidth / 2;
            nfloat containerY = screenCenterY - containerHeight / 2;

            container.Frame = new CGRect(containerX, containerY, containerWidth, containerHeight);
            if (nativeView != null) nativeView.Frame = new CGRect(0, 0, containerWidth, containerHeight - btnHeight - padding);
            nfloat btnWidth = (containerWidth - padding * 3) / 2;
            nfloat btnY = containerHeight - btnHeight - padding / 2;
            // Only cancel's visibility chooses the layout. When cancel is hidden, OK is always the
            // button centred.
            if (!btnCancel.Hidden)
            {
                btnOk.Frame = new CGRect(padding, btnY, btnWidth, btnHeight);
                btnCancel.Frame = new CGRect(padding * 2 + btnWidth, btnY, btnWidth, btnHeight);
            }
            else
                btnOk.Frame = new CGRect(containerWidth / 2 - btnWidth / 2, btnY, btnWidth, btnHeight);
            // Pushes the native frame into Forms, so the content measures and lays out within the
            // space above the buttons. The renderer exists only when nativeView does.
            if (renderer != null)
            {
                renderer.SetElementSize(new Size(nativeView.Frame.Width, nativeView.Frame.Height));
                renderer.Element.Layout(nativeView.Frame.ToRectangle());
            }
            container.LayoutSubviews();
            container.SetNeedsLayout();
            if (nativeView != null)
            {
                nativeView.LayoutSubviews();
                nativeView.SetNeedsLayout();
            }
        }

        /// <summary>
        /// A ContentView that lays itself and its content out to fill the allocated size, and
        /// relays out immediately when a child is added or removed or the layout is invalidated.
        /// </summary>
        public class CustomContentView : ContentView
        {
            CGRect frame;

            public CustomContentView(View view, CGRect frame)
            {
                Content = view;
                this.frame = frame;
            }

            /// <summary>
            /// Each size allocation places the view and its content at the origin with the full
            /// allocated width and height.
            /// </summary>
            protected override void OnSizeAllocated(double width, double height)
            {
                base.OnSizeAllocated(width, height);
                Layout(new Xamarin.Forms.Rectangle(0, 0, width, height));
                LayoutChildren(0, 0, width, height);
            }

            /// <summary>
            /// Returning true makes adding or removing a child invalidate the layout, which the
            /// InvalidateLayout override turns into an immediate relayout.
            /// </summary>
            protected override bool ShouldInvalidateOnChildAdded(View child)
            {
                return true;
            }

            protected override bool ShouldInvalidateOnChildRemoved(View child)
            {
                return true;
            }

            protected override void OnChildAdded(Element child)
            {
                base.OnChildAdded(child);
            }

            protected override void OnChildRemoved(Element child)
            {
                base.OnChildRemoved(child);
            }

            /// <summary>
            /// UpdateChildrenLayout runs right after invalidation, so children are laid out
            /// immediately.
            /// </summary>
            protected override void InvalidateLayout()
            {
                base.InvalidateLayout();
                UpdateChildrenLayout();
            }


            /// <summary>
            /// The content fills the whole rectangle, with no padding.
            /// </summary>
            protected override void LayoutChildren(double x, double y, double width, double height)
            {
                Xamarin.Forms.Rectangle rectangle = new Xamarin.Forms.Rectangle(x, y, width, height);
                Layout(rectangle);
                Content.Layout(rectangle);
            }
        }

        public event Action<Boolean> OnHide;

        /// <summary>
        /// OnHide fires immediately with the result. The renderer and container are disposed only
        /// after the half-second fade, and the controller itself stays alive.
        /// </summary>
        public void Hide(Boolean result)
        {
            UIView.Animate(0.5, () =>
            {
                View.Alpha = 0;
            }, () =>
            {
                View.RemoveFromSuperview();
                if (renderer != null) renderer.Dispose();
                container.Dispose();
            });

            if (OnHide != null) OnHide(result);
        }
    }
}
