// Stand-in for UIKit.UIResponder, UIView and small view types (Xamarin.iOS): a view tree whose layout and display
// passes run on the main queue; controllers appear as their views join a window.
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit;

public partial class UIResponder : NSObject
{
    internal static UIResponder First;
    public virtual bool CanBecomeFirstResponder => false;
    public virtual bool IsFirstResponder => First == this;

    public virtual bool BecomeFirstResponder()
    {
        if (First == this) return true;
        if (!CanBecomeFirstResponder || (First != null && !First.ResignFirstResponder())) return false;
        First = this;
        return true;
    }

    public virtual bool ResignFirstResponder()
    {
        if (First == this) First = null;
        return true;
    }

    /// <summary>
    /// Every action gives false here, while UIKit answers from the actions the responder implements
    /// and then asks the next responder.
    /// </summary>
    public virtual bool CanPerform(Selector action, NSObject withSender) => false;
    /// <summary>
    /// These touch bodies are empty here; UIKit's UIResponder passes touches on to the next
    /// responder.
    /// </summary>
    public virtual void TouchesBegan(NSSet touches, UIEvent evt) { }
    public virtual void TouchesMoved(NSSet touches, UIEvent evt) { }
    public virtual void TouchesEnded(NSSet touches, UIEvent evt) { }
    public virtual void TouchesCancelled(NSSet touches, UIEvent evt) { }
}

public partial class UIEvent : NSObject { }

public partial class UIView : UIResponder
{
    CGRect frame;
    CALayer layer;
    UIColor tint;
    bool needsLayout, needsDisplay;
    readonly List<UIView> subviews = new List<UIView>();
    readonly List<UIGestureRecognizer> gestures = new List<UIGestureRecognizer>();
    internal UIViewController Controller;

    public UIView() { }
    public UIView(CGRect frame) { this.frame = frame; }
    public UIView(NSCoder coder) { }

    public virtual CGRect Frame
    {
        get => frame;
        set
        {
            var old = frame.Size;
            frame = value;
            if (old == value.Size) return;
            Autoresize(old);
            SetNeedsLayout();
            SetNeedsDisplay();
        }
    }

    public CGRect Bounds
    {
        // Bounds always starts at the origin here, and a size change keeps Frame's origin fixed;
        // in UIKit the bounds origin can be set, and a bounds size change resizes the frame around
        // its center.
        get => new CGRect(CGPoint.Empty, frame.Size);
        set => Frame = new CGRect(frame.Location, value.Size);
    }

    public CGPoint Center
    {
        get => new CGPoint(frame.GetMidX(), frame.GetMidY());
        set => Frame = new CGRect(value.X - frame.Width / 2, value.Y - frame.Height / 2, frame.Width, frame.Height);
    }

    public CALayer Layer => layer ?? (layer = new CALayer { View = this });
    public UIColor BackgroundColor { get; set; }
    public nfloat Alpha { get => Layer.Opacity; set => Layer.Opacity = (float)value; }
    public bool Hidden { get; set; }
    public bool Opaque { get; set; }
    public bool ClipsToBounds { get => Layer.MasksToBounds; set => Layer.MasksToBounds = value; }
    public UIViewContentMode ContentMode { get; set; }
    public UIViewAutoresizing AutoresizingMask { get; set; }
    public bool UserInteractionEnabled { get; set; } = true;
    /// <summary>
    /// This is fixed at 2 here; UIKit takes the scale from the screen the view is on.
    /// </summary>
    public nfloat ContentScaleFactor { get; set; } = 2;
    public CGAffineTransform Transform { get; set; } = CGAffineTransform.MakeIdentity();
    public UIColor TintColor { get => tint ?? Superview?.TintColor ?? UIColor.FromRGB(0, 122, 255); set => tint = value; }

    public UIView Superview { get; private set; }
    public UIView[] Subviews => subviews.ToArray();

    public UIWindow Window
    {
        get
        {
            for (var v = this; v != null; v = v.Superview)
                if (v is UIWindow w) return w;
            return null;
        }
    }

    public virtual void AddSubview(UIView view) => Insert(view, subviews.Count);
    public void Add(UIView view) => AddSubview(view);
    public void AddSubviews(params UIView[] views) { foreach (var v in views) AddSubview(v); }
    public virtual void InsertSubview(UIView view, nint atIndex) => Insert(view, (int)atIndex);
    public virtual void InsertSubviewBelow(UIView view, UIView siblingSubview) => Insert(view, Math.Max(0, subviews.IndexOf(siblingSubview)));

    void Insert(UIView view, int index)
    {
        if (view == null || view == this) return;
        bool was = view.Window != null;
        if (view.Superview != this) view.WillMoveToSuperview(this);
        var old = view.Superview;
        if (old != null) { index -= old == this && old.subviews.IndexOf(view) < index ? 1 : 0; old.subviews.Remove(view); }
        subviews.Insert(Math.Min(Math.Max(index, 0), subviews.Count), view);
        view.Superview = this;
        if (old != this) view.MovedToSuperview();
        view.SetNeedsLayout();
        SetNeedsLayout();
        if (was != (view.Window != null)) Appear(view, !was);
    }

    public virtual void RemoveFromSuperview()
    {
        var sv = Superview;
        if (sv == null) return;
        bool was = Window != null;
        WillMoveToSuperview(null);
        sv.subviews.Remove(this);
        Superview = null;
        MovedToSuperview();
        if (was) Appear(this, false);
        sv.SetNeedsLayout();
    }

    // Controllers whose views join a window appear (will, a layout pass, did), as UIKit does; leaving, they disappear.
    static void Appear(UIView v, bool appearing)
    {
        Notify(v, appearing, true);
        if (appearing) v.LayoutIfNeeded();
        Notify(v, appearing, false);
    }

    static void Notify(UIView v, bool appearing, bool will)
    {
        var vc = v.Controller;
        if (vc != null && will) { if (appearing) vc.ViewWillAppear(false); else vc.ViewWillDisappear(false); }
        foreach (var s in v.Subviews) Notify(s, appearing, will);
        if (vc != null && !will) { if (appearing) vc.ViewDidAppear(false); else vc.ViewDidDisappear(false); }
    }

    public virtual void WillMoveToSuperview(UIView newsuper) { }
    public virtual void MovedToSuperview() { }

    public bool IsDescendantOfView(UIView view)
    {
        for (var v = this; v != null; v = v.Superview)
            if (v == view) return true;
        return false;
    }

    void Autoresize(CGSize old)
    {
        nfloat dw = frame.Width - old.Width, dh = frame.Height - old.Height;
        foreach (var s in Subviews)
        {
            var m = s.AutoresizingMask;
            if (m == UIViewAutoresizing.None) continue;
            var f = s.Frame;
            Flex(ref f.Location.X, ref f.Size.Width, dw, m, UIViewAutoresizing.FlexibleLeftMargin, UIViewAutoresizing.FlexibleWidth, UIViewAutoresizing.FlexibleRightMargin);
            Flex(ref f.Location.Y, ref f.Size.Height, dh, m, UIViewAutoresizing.FlexibleTopMargin, UIViewAutoresizing.FlexibleHeight, UIViewAutoresizing.FlexibleBottomMargin);
            s.Frame = f;
        }
    }

    static void Flex(ref nfloat pos, ref nfloat size, nfloat d, UIViewAutoresizing m, UIViewAutoresizing before, UIViewAutoresizing grow, UIViewAutoresizing after)
    {
        int n = ((m & before) != 0 ? 1 : 0) + ((m & grow) != 0 ? 1 : 0) + ((m & after) != 0 ? 1 : 0);
        if (n == 0) return;
        if ((m & before) != 0) pos += d / n;
        if ((m & grow) != 0) size += d / n;
    }

    // A layout pass (queued by SetNeedsLayout): the controller's ViewWillLayoutSubviews, LayoutSubviews,
    // the controller's ViewDidLayoutSubviews, then down the tree.
    public virtual void SetNeedsLayout()
    {
        if (needsLayout) return;
        needsLayout = true;
        MainQueue.Post(LayoutIfNeeded);
    }

    public virtual void LayoutIfNeeded()
    {
        if (needsLayout)
        {
            needsLayout = false;
            Controller?.ViewWillLayoutSubviews();
            Controller?.LayoutContent();
            LayoutSubviews();
            Controller?.ViewDidLayoutSubviews();
        }
        foreach (var s in Subviews) s.LayoutIfNeeded();
    }

    public virtual void LayoutSubviews() { }

    public virtual void SetNeedsDisplay()
    {
        if (needsDisplay) return;
        needsDisplay = true;
        MainQueue.Post(() => { if (!needsDisplay) return; needsDisplay = false; Draw(Bounds); });
    }

    public virtual void Draw(CGRect rect) { }

    public virtual CGSize SizeThatFits(CGSize size) => frame.Size;
    public virtual void SizeToFit() => Frame = new CGRect(frame.Location, SizeThatFits(frame.Size));
    public virtual CGSize IntrinsicContentSize => new CGSize(-1, -1);

    public virtual bool EndEditing(bool force)
    {
        // force is ignored here; in UIKit a true force makes the responder resign even if it would
        // refuse.
        return First is UIView v && v.IsDescendantOfView(this) && v.ResignFirstResponder();
    }

    public UIGestureRecognizer[] GestureRecognizers => gestures.ToArray();

    public virtual void AddGestureRecognizer(UIGestureRecognizer gestureRecognizer)
    {
        gestures.Add(gestureRecognizer);
        gestureRecognizer.View = this;
    }

    // Animations run at once: the changes, then the completion.
    public static void Animate(double duration, Action animation) => animation();
    public static void Animate(double duration, Action animation, Action completion) { animation(); completion?.Invoke(); }
    /// <summary>
    /// The delay and options are ignored as well, so nothing waits for the delay as UIKit does.
    /// </summary>
    public static void Animate(double duration, double delay, UIViewAnimationOptions options, Action animation, Action completion) { animation(); completion?.Invoke(); }

    // What the host prints for this view on the stand-in's screen.
    internal virtual string ScreenText => null;
}

public partial class UIGestureRecognizer : NSObject
{
    readonly List<Action> actions = new List<Action>();
    public UIGestureRecognizer() { }
    public UIGestureRecognizer(Action action) { AddTarget(action); }
    public bool Enabled { get; set; } = true;
    public virtual UIView View { get; internal set; }
    public void AddTarget(Action action) => actions.Add(action);

    // Stand-in input: the user makes this gesture on its view.
    public void Recognize()
    {
        // Hidden is not checked here, though UIKit delivers no touches to a hidden view.
        if (!Enabled || View == null || !View.UserInteractionEnabled) return;
        foreach (var a in actions.ToArray()) a();
    }
}

public partial class UITapGestureRecognizer : UIGestureRecognizer
{
    public UITapGestureRecognizer(Action action) : base(action) { }
}

public struct UIEdgeInsets
{
    public nfloat Top, Left, Bottom, Right;
    public static readonly UIEdgeInsets Zero;
    public UIEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right) { Top = top; Left = left; Bottom = bottom; Right = right; }
    public CGRect InsetRect(CGRect rect) => new CGRect(rect.X + Left, rect.Y + Top, rect.Width - Left - Right, rect.Height - Top - Bottom);
}

[Flags]
public enum UIViewAutoresizing : ulong
{
    None = 0, FlexibleLeftMargin = 1, FlexibleWidth = 2, FlexibleRightMargin = 4,
    FlexibleTopMargin = 8, FlexibleHeight = 16, FlexibleBottomMargin = 32,
    FlexibleMargins = 45, FlexibleDimensions = 18, All = 63
}

public enum UIViewContentMode : long
{
    ScaleToFill, ScaleAspectFit, ScaleAspectFill, Redraw, Center, Top, Bottom, Left, Right, TopLeft, TopRight, BottomLeft, BottomRight
}

[Flags]
public enum UIViewAnimationOptions : ulong
{
    LayoutSubviews = 1, AllowUserInteraction = 2, BeginFromCurrentState = 4,
    CurveEaseInOut = 0, CurveEaseIn = 1 << 16, CurveEaseOut = 2 << 16, CurveLinear = 3 << 16
}
