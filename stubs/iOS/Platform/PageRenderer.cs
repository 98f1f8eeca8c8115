// Stand-in for Xamarin.Forms.Platform.iOS.PageRenderer and NavigationRenderer: pages as view controllers, NavigationPage as a UINavigationController following its stack.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    public partial class PageRenderer : UIViewController, IVisualElementRenderer
    {
        VisualElementPackager packager;

        public VisualElement Element { get; private set; }
        public UIView NativeView { get { return View; } }
        public UIViewController ViewController { get { return this; } }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            VisualElement oldElement = Element;
            Element = element;
            if (oldElement != null) oldElement.PropertyChanged -= OnHandlePropertyChanged;
            if (element != null)
            {
                element.PropertyChanged += OnHandlePropertyChanged;
                Title = ((Page)element).Title;
            }
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
            if (element != null) UpdateBackground();
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { ElementChanged?.Invoke(this, e); }

        void OnHandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Page.TitleProperty.PropertyName) Title = ((Page)Element).Title;
            else if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName) UpdateBackground();
        }

        void UpdateBackground()
        {
            // BackgroundImage is not applied in this stub, while Xamarin.Forms shows it as a
            // pattern colour before falling back to BackgroundColor.
            View.BackgroundColor = Element.BackgroundColor == Color.Default ? UIColor.White : Element.BackgroundColor.ToUIColor();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            packager = new VisualElementPackager(this);
            packager.Load();
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();
            if (Element != null) Element.Layout(View.Bounds.ToRectangle());
        }

        public override void ViewDidAppear(bool animated)
        {
            // This stub sends Appearing on every call, and ViewDidDisappear sends Disappearing the
            // same way, while Xamarin.Forms sends each only once per appearance and never after
            // disposal.
            base.ViewDidAppear(animated);
            (Element as Page)?.SendAppearing();
        }

        public override void ViewDidDisappear(bool animated)
        {
            base.ViewDidDisappear(animated);
            (Element as Page)?.SendDisappearing();
        }

        public SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            return NativeView.GetSizeRequest(widthConstraint, heightConstraint);
        }

        public void SetElementSize(Size size) { Element.Layout(new Rectangle(Element.X, Element.Y, size.Width, size.Height)); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                if (packager != null) packager.Dispose();
                packager = null;
                Platform.SetRenderer(Element, null);
                SetElement(null);
            }
            base.Dispose(disposing);
        }
    }

    public partial class NavigationRenderer : UINavigationController, IVisualElementRenderer
    {
        TaskCompletionSource<bool> pendingPop;
        bool syncing;

        public VisualElement Element { get; private set; }
        public UIView NativeView { get { return View; } }
        public UIViewController ViewController { get { return this; } }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            VisualElement oldElement = Element;
            Element = element;
            var oldPage = oldElement as NavigationPage;
            if (oldPage != null)
            {
                oldPage.PushRequested -= OnPushRequested;
                oldPage.PopRequested -= OnPopRequested;
                oldPage.PopToRootRequested -= OnPopToRootRequested;
            }
            var page = element as NavigationPage;
            if (page != null)
            {
                page.PushRequested += OnPushRequested;
                page.PopRequested += OnPopRequested;
                page.PopToRootRequested += OnPopToRootRequested;
                foreach (Page child in page.Pages) PushPage(child, false);
            }
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { ElementChanged?.Invoke(this, e); }

        void PushPage(Page page, bool animated)
        {
            IVisualElementRenderer renderer = Platform.GetRenderer(page) ?? Platform.CreateRenderer(page);
            // Page controllers are pushed bare here, while Xamarin.Forms wraps each page in a
            // parenting controller that carries its title, toolbar items and back button settings.
            PushViewController(renderer.ViewController, animated);
        }

        void OnPushRequested(object sender, NavigationRequestedEventArgs e)
        {
            PushPage(e.Page, e.Animated);
            // The push task is already complete when it is returned, while Xamarin.Forms finishes
            // it only once the pushed page has appeared.
            e.Task = Task.FromResult(true);
        }

        // A Forms pop goes through the (overridable) native pop; it completes when the native stack really pops.
        void OnPopRequested(object sender, NavigationRequestedEventArgs e)
        {
            if (syncing) return;
            e.Task = Pop(() => PopViewController(e.Animated));
        }

        void OnPopToRootRequested(object sender, NavigationRequestedEventArgs e)
        {
            e.Task = Pop(() => PopToRootViewController(e.Animated));
        }

        Task<bool> Pop(Action pop)
        {
            var tcs = pendingPop = new TaskCompletionSource<bool>();
            pop();
            return tcs.Task;
        }

        public override UIViewController PopViewController(bool animated)
        {
            UIViewController popped = base.PopViewController(animated);
            if (popped != null) Popped();
            return popped;
        }

        public override UIViewController[] PopToRootViewController(bool animated)
        {
            UIViewController[] popped = base.PopToRootViewController(animated);
            if (popped != null && popped.Length > 0) Popped();
            return popped;
        }

        public override UIViewController[] PopToViewController(UIViewController viewController, bool animated)
        {
            UIViewController[] popped = base.PopToViewController(viewController, animated);
            if (popped != null && popped.Length > 0) Popped();
            return popped;
        }

        // The native stack popped: finish the Forms pop that asked for it, or (back button) pop the Forms stack to match.
        void Popped()
        {
            TaskCompletionSource<bool> tcs = pendingPop;
            pendingPop = null;
            if (tcs != null)
            {
                tcs.SetResult(true);
                return;
            }
            var page = Element as NavigationPage;
            if (page == null) return;
            syncing = true;
            while (page.StackDepth > ViewControllers.Length && page.StackDepth > 1) page.PopAsyncInner(false, true);
            syncing = false;
        }

        public SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            return NativeView.GetSizeRequest(widthConstraint, heightConstraint);
        }

        public void SetElementSize(Size size) { Element.Layout(new Rectangle(Element.X, Element.Y, size.Width, size.Height)); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Platform.SetRenderer(Element, null);
                SetElement(null);
            }
            base.Dispose(disposing);
        }
    }
}
