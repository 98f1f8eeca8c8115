// Stand-in for UIKit.UIViewController and the controllers built on it (Xamarin.iOS): the view is made on
// first access (LoadView, then ViewDidLoad); presenting puts the presented view on the window; navigation
// keeps a stack under a UINavigationBar; the page view controller shows pages in a scroll view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace UIKit;

public partial class UIViewController : UIResponder
{
    UIView view;
    string title;
    UINavigationItem navigationItem;
    UIPopoverPresentationController popover;
    readonly List<UIViewController> children = new List<UIViewController>();

    public UIViewController() { }

    public virtual UIView View
    {
        get
        {
            if (view == null)
            {
                LoadView();
                if (view == null) View = new UIView(UIScreen.MainScreen.Bounds);
                ViewDidLoad();
            }
            return view;
        }
        set
        {
            if (view != null) view.Controller = null;
            view = value;
            if (view != null) view.Controller = this;
        }
    }

    public bool IsViewLoaded => view != null;
    public void LoadViewIfNeeded() { _ = View; }
    // Released, as UIKit deallocates a controller nothing else holds: its view no longer calls it.
    protected override void Dispose(bool disposing) { if (view != null) view.Controller = null; base.Dispose(disposing); }
    public virtual void LoadView() => View = new UIView(UIScreen.MainScreen.Bounds);
    public virtual void ViewDidLoad() { }
    public virtual void ViewWillAppear(bool animated) { }
    public virtual void ViewDidAppear(bool animated) { }
    public virtual void ViewWillDisappear(bool animated) { }
    public virtual void ViewDidDisappear(bool animated) { }
    public virtual void ViewWillLayoutSubviews() { }
    public virtual void ViewDidLayoutSubviews() { }
    public virtual void ViewDidUnload() { }
    public virtual void DidReceiveMemoryWarning() { }
    internal virtual void LayoutContent() { }

    public string Title
    {
        get => title;
        set { title = value; NavigationItem.Title = value; }
    }

    public UINavigationItem NavigationItem => navigationItem ?? (navigationItem = new UINavigationItem());
    public bool HidesBottomBarWhenPushed { get; set; }
    /// <summary>
    /// Defaults to FullScreen here. UIKit's default is Automatic, which this enum lacks and which
    /// shows most controllers as a page sheet.
    /// </summary>
    public UIModalPresentationStyle ModalPresentationStyle { get; set; }

    public UIPopoverPresentationController PopoverPresentationController =>
        ModalPresentationStyle != UIModalPresentationStyle.Popover ? null : popover ?? (popover = new UIPopoverPresentationController());

    public void Add(UIView view) => View.AddSubview(view);

    public UIViewController ParentViewController { get; private set; }
    public bool IsMovingFromParentViewController { get; internal set; }
    public bool IsBeingDismissed { get; private set; }

    public UINavigationController NavigationController
    {
        get
        {
            for (var p = ParentViewController; p != null; p = p.ParentViewController)
                if (p is UINavigationController n) return n;
            return null;
        }
    }

    public virtual void AddChildViewController(UIViewController childController)
    {
        if (childController.ParentViewController == this) return;
        childController.RemoveFromParentViewController();
        children.Add(childController);
        childController.ParentViewController = this;
    }

    public virtual void RemoveFromParentViewController()
    {
        ParentViewController?.children.Remove(this);
        ParentViewController = null;
    }


    public UIViewController PresentedViewController { get; private set; }
    public UIViewController PresentingViewController { get; private set; }

    // The presented controller's view goes on top of this controller's window.
    public virtual void PresentViewController(UIViewController viewControllerToPresent, bool animated, Action completionHandler)
    {
        var vc = viewControllerToPresent;
        if (PresentedViewController != null || vc.PresentingViewController != null)
        {
            Console.WriteLine($"Warning: Attempt to present {vc.GetType().Name} on {GetType().Name} which is already presenting");
            return;
        }
        PresentedViewController = vc;
        vc.PresentingViewController = this;
        var window = (IsViewLoaded ? View.Window : null) ?? UIApplication.SharedApplication?.KeyWindow;
        if (window != null)
        {
            // Every style, Popover and FormSheet included, fills the window here, where UIKit
            // sizes and places the presented view by its ModalPresentationStyle.
            vc.View.Frame = window.Bounds;
            window.AddSubview(vc.View);
        }
        else
        {
            vc.LoadViewIfNeeded();
            vc.ViewWillAppear(animated);
            vc.ViewDidAppear(animated);
        }
        // The completion runs at once, before this method returns; UIKit calls it only after the
        // presentation transition ends.
        completionHandler?.Invoke();
    }

    // Dismisses what this controller presents, or this controller when it is the presented one.
    public virtual void DismissViewController(bool animated, Action completionHandler)
    {
        var presenter = PresentedViewController != null ? this : PresentingViewController;
        if (presenter == null) { ParentViewController?.DismissViewController(animated, completionHandler); return; }
        var vc = presenter.PresentedViewController;
        if (vc.IsBeingDismissed) return;
        if (vc.PresentedViewController != null) vc.DismissViewController(false, null);
        vc.IsBeingDismissed = true;
        if (vc.View.Superview != null) vc.View.RemoveFromSuperview();
        else { vc.ViewWillDisappear(animated); vc.ViewDidDisappear(animated); }
        vc.IsBeingDismissed = false;
        presenter.PresentedViewController = null;
        vc.PresentingViewController = null;
        completionHandler?.Invoke();
    }
}

public partial class UINavigationController : UIViewController
{
    readonly List<UIViewController> stack = new List<UIViewController>();

    public UINavigationController() { NavigationBar = new UINavigationBar(new CGRect(0, 20, UIScreen.MainScreen.Bounds.Width, 44)) { Controller = this }; }
    public UINavigationController(UIViewController rootViewController) : this() { PushViewController(rootViewController, false); }

    public UINavigationBar NavigationBar { get; }
    public UIGestureRecognizer InteractivePopGestureRecognizer { get; } = new UIGestureRecognizer();
    public UIViewController TopViewController => stack.LastOrDefault();

    public UIViewController[] ViewControllers
    {
        get => stack.ToArray();
        set => SetViewControllers(value, false);
    }

    public virtual void SetViewControllers(UIViewController[] controllers, bool animated)
    {
        var top = TopViewController;
        foreach (var c in stack.Except(controllers)) c.RemoveFromParentViewController();
        stack.Clear();
        foreach (var c in controllers) { AddChildViewController(c); stack.Add(c); }
        Show(top, TopViewController);
    }

    public virtual void PushViewController(UIViewController viewController, bool animated)
    {
        var top = TopViewController;
        AddChildViewController(viewController);
        // No check for a controller already on the stack, so pushing it twice lists it twice.
        // UIKit raises an exception for pushing the same instance more than once.
        stack.Add(viewController);
        Show(top, viewController);
    }

    public virtual UIViewController PopViewController(bool animated)
    {
        if (stack.Count < 2) return null;
        return PopTo(stack[stack.Count - 2])[0];
    }

    public virtual UIViewController[] PopToRootViewController(bool animated) => stack.Count == 0 ? null : PopTo(stack[0]);
    public virtual UIViewController[] PopToViewController(UIViewController viewController, bool animated) => PopTo(viewController);

    UIViewController[] PopTo(UIViewController viewController)
    {
        int i = stack.IndexOf(viewController);
        if (i < 0) return null;
        var popped = stack.Skip(i + 1).ToArray();
        if (popped.Length == 0) return popped;
        var top = popped.Last();
        stack.RemoveRange(i + 1, popped.Length);
        top.IsMovingFromParentViewController = true;
        Show(top, viewController);
        top.IsMovingFromParentViewController = false;
        foreach (var c in popped) c.RemoveFromParentViewController();
        return popped;
    }

    void Show(UIViewController from, UIViewController to)
    {
        if (!IsViewLoaded) return;
        if (from != null && from != to && from.IsViewLoaded) from.View.RemoveFromSuperview();
        if (to == null || to.View.Superview == View) return;
        to.View.Frame = Content;
        View.InsertSubviewBelow(to.View, NavigationBar);
    }

    public override void LoadView()
    {
        base.LoadView();
        View.AddSubview(NavigationBar);
        Show(null, TopViewController);
    }

    internal override void LayoutContent()
    {
        NavigationBar.Frame = new CGRect(0, 20, View.Bounds.Width, 44);
        var top = TopViewController;
        if (top != null && top.IsViewLoaded && top.View.Superview == View) top.View.Frame = Content;
    }

    /// <summary>
    /// The content rect sits below a fixed 20-point status bar and 44-point bar, so a 375×667 view
    /// gives 375×603 at y 64. In UIKit, a translucent bar leaves the top controller's view full
    /// size behind it, and the bar's height follows the safe area.
    /// </summary>
    CGRect Content => NavigationBar.Hidden ? View.Bounds : new CGRect(0, 64, View.Bounds.Width, View.Bounds.Height - 64);
}

public partial class UINavigationBar : UIView
{
    internal UINavigationController Controller;
    public UINavigationBar(CGRect frame) : base(frame) { }

    public UIColor BarTintColor { get; set; }
    public UIStringAttributes TitleTextAttributes { get; set; }
    public UIBarStyle BarStyle { get; set; }
    public UINavigationItem[] Items => Controller?.ViewControllers.Select(c => c.NavigationItem).ToArray() ?? new UINavigationItem[0];
    public UINavigationItem TopItem => Items.LastOrDefault();
    public UINavigationItem BackItem => Items.Length > 1 ? Items[Items.Length - 2] : null;
    internal override string ScreenText => TopItem?.Title;

    // Stand-in input: the user taps the back button. The bar asks its navigation controller's
    // navigationBar:shouldPopItem: method, when it has one, as UIKit does; else the controller pops.
    public void TapBack()
    {
        var nav = Controller;
        if (nav == null || nav.ViewControllers.Length < 2) return;
        var should = nav.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>(true).Any(a => a.Selector == "navigationBar:shouldPopItem:"));
        if (should == null || (bool)should.Invoke(nav, new object[] { this, TopItem }))
            nav.PopViewController(true);
    }
}

public partial class UINavigationItem : NSObject
{
    public UINavigationItem() { }
    public UINavigationItem(string title) { Title = title; }
    public string Title { get; set; }
}

public partial class UIBarButtonItem : NSObject
{
    public UIBarButtonItem(string title, UIBarButtonItemStyle style, EventHandler handler) { Title = title; Style = style; Clicked += handler; }
    public UIBarButtonItem(UIImage image, UIBarButtonItemStyle style, EventHandler handler) { Image = image; Style = style; Clicked += handler; }
    /// <summary>
    /// A system item gets no Title or Image here, so it adds nothing to a toolbar's ScreenText;
    /// UIKit gives each system item its own built-in title or icon.
    /// </summary>
    public UIBarButtonItem(UIBarButtonSystemItem systemItem, EventHandler handler) { Clicked += handler; }
    public UIBarButtonItem(UIBarButtonSystemItem systemItem) { }
    public UIBarButtonItem(UIView customView) { CustomView = customView; }

    public string Title { get; set; }
    public UIImage Image { get; set; }
    public UIBarButtonItemStyle Style { get; set; }
    public UIView CustomView { get; set; }
    public bool Enabled { get; set; } = true;
    public UIColor TintColor { get; set; }
    public event EventHandler Clicked;

    // Stand-in input: the user taps this item.
    public void Tap() { if (Enabled) Clicked?.Invoke(this, EventArgs.Empty); }
}

public partial class UIToolbar : UIView
{
    public UIToolbar() { }
    public UIToolbar(CGRect frame) : base(frame) { }
    public UIBarButtonItem[] Items { get; set; } = new UIBarButtonItem[0];
    public void SetItems(UIBarButtonItem[] items, bool animated) => Items = items;
    public UIColor BarTintColor { get; set; }
    public UIBarStyle BarStyle { get; set; }
    internal override string ScreenText => string.Join(" | ", Items.Where(i => i.Title != null).Select(i => i.Title));
}

public partial class UIPopoverPresentationController : NSObject
{
    public UIView SourceView { get; set; }
    public CGRect SourceRect { get; set; }
    public UIPopoverArrowDirection PermittedArrowDirections { get; set; } = UIPopoverArrowDirection.Any;
}

public delegate void UICompletionHandler(bool finished);

public partial class UIPageViewController : UIViewController
{
    UIScrollView scroll;

    /// <summary>
    /// The style, orientation and spine location are ignored: pages always lie in a scroll view.
    /// UIKit curls pages for PageCurl and keeps Scroll only for that style.
    /// </summary>
    public UIPageViewController(UIPageViewControllerTransitionStyle style, UIPageViewControllerNavigationOrientation navigationOrientation, UIPageViewControllerSpineLocation spineLocation)
    {
    }

    public UIPageViewControllerDataSource DataSource { get; set; }
    public UIPageViewControllerDelegate Delegate { get; set; }
    UIViewController[] pages = new UIViewController[0];
    public UIViewController[] ViewControllers => (UIViewController[])pages.Clone();
    public UIGestureRecognizer[] GestureRecognizers => new UIGestureRecognizer[0];

    public virtual void SetViewControllers(UIViewController[] viewControllers, UIPageViewControllerNavigationDirection direction, bool animated, UICompletionHandler completionHandler)
    {
        var old = pages;
        pages = (UIViewController[])viewControllers?.Clone() ?? new UIViewController[0];
        Place(old);
        completionHandler?.Invoke(true);
    }

    void Place(UIViewController[] old)
    {
        if (scroll == null) return;
        foreach (var o in old.Except(pages))
        {
            if (o.IsViewLoaded) o.View.RemoveFromSuperview();
            o.RemoveFromParentViewController();
        }
        // Every page gets the whole scroll bounds, so with more than one page they overlap.
        // UIKit's Scroll style takes exactly one controller and raises an exception for any other
        // count.
        foreach (var c in pages)
        {
            AddChildViewController(c);
            c.View.Frame = scroll.Bounds;
            if (c.View.Superview != scroll) scroll.AddSubview(c.View);
        }
    }

    public override void LoadView()
    {
        base.LoadView();
        View.AddSubview(scroll = new UIScrollView(View.Bounds));
        Place(new UIViewController[0]);
    }

    internal override void LayoutContent()
    {
        scroll.Frame = View.Bounds;
        foreach (var c in pages) c.View.Frame = scroll.Bounds;
    }

    // Stand-in input: the user swipes to the next (Forward) or previous (Reverse) page. Nothing
    // happens without a data source, while the page scroll view's scrolling is off, or at either end.
    public void Swipe(UIPageViewControllerNavigationDirection direction)
    {
        if (DataSource == null || scroll == null || !scroll.ScrollEnabled || pages.Length == 0) return;
        var current = pages[0];
        var next = direction == UIPageViewControllerNavigationDirection.Forward
            ? DataSource.GetNextViewController(this, current)
            : DataSource.GetPreviousViewController(this, current);
        if (next == null) return;
        var previous = pages;
        Delegate?.WillTransition(this, new[] { next });
        if (pages.Length == 0 || pages[0] != next)
        {
            var shown = pages;
            pages = new[] { next };
            Place(shown);
        }
        Delegate?.DidFinishAnimating(this, true, previous, true);
    }
}

public partial class UIPageViewControllerDataSource : NSObject
{
    public virtual UIViewController GetNextViewController(UIPageViewController pageViewController, UIViewController referenceViewController) => null;
    public virtual UIViewController GetPreviousViewController(UIPageViewController pageViewController, UIViewController referenceViewController) => null;
}

public partial class UIPageViewControllerDelegate : NSObject
{
    public virtual void WillTransition(UIPageViewController pageViewController, UIViewController[] pendingViewControllers) { }
    public virtual void DidFinishAnimating(UIPageViewController pageViewController, bool finished, UIViewController[] previousViewControllers, bool completed) { }
}

public enum UIPageViewControllerTransitionStyle : long { PageCurl, Scroll }
public enum UIPageViewControllerNavigationOrientation : long { Horizontal, Vertical }
public enum UIPageViewControllerSpineLocation : long { None, Min, Mid, Max }
public enum UIPageViewControllerNavigationDirection : long { Forward, Reverse }
public enum UIModalPresentationStyle : long { None = -1, FullScreen = 0, PageSheet, FormSheet, CurrentContext, Custom, OverFullScreen, OverCurrentContext, Popover }
[Flags] public enum UIPopoverArrowDirection : ulong { Up = 1, Down = 2, Left = 4, Right = 8, Any = 15, Unknown = ulong.MaxValue }
public enum UIBarStyle : long { Default, Black, BlackTranslucent }
public enum UIBarButtonItemStyle : long { Plain, Bordered, Done }
public enum UIBarButtonSystemItem : long { Done, Cancel, Edit, Save, Add, FlexibleSpace, FixedSpace, Compose, Reply, Action, Organize, Bookmarks, Search, Refresh, Stop, Camera, Trash, Play, Pause, Rewind, FastForward, Undo, Redo }
