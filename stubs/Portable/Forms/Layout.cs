// Stand-in for Xamarin.Forms Layout, Layout<T>, ContentView and StackLayout (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms;

public abstract partial class Layout : View
{
    protected readonly List<Element> InternalChildren = new List<Element>();

    public override IReadOnlyList<Element> LogicalChildren => InternalChildren.AsReadOnly();

    protected abstract void LayoutChildren(double x, double y, double width, double height);

    public void ForceLayout() => UpdateChildrenLayout();

    protected void UpdateChildrenLayout()
    {
        // Children get the whole area from 0,0; Xamarin.Forms first takes the layout's Padding off
        // it.
        if (Width >= 0 && Height >= 0) LayoutChildren(0, 0, Width, Height);
    }

    /// <summary>
    /// Lays the children out again at once and raises no MeasureInvalidated, whereas Xamarin.Forms'
    /// InvalidateLayout also invalidates this layout's own measure so that its parent measures it
    /// again.
    /// </summary>
    protected virtual void InvalidateLayout() => UpdateChildrenLayout();
    protected virtual bool ShouldInvalidateOnChildAdded(View child) => true;
    protected virtual bool ShouldInvalidateOnChildRemoved(View child) => true;
    protected override void OnSizeAllocated(double width, double height) => UpdateChildrenLayout();

    protected override void OnChildAdded(Element child)
    {
        base.OnChildAdded(child);
        // A child that is not a View makes this cast throw in this stub; Xamarin.Forms casts with
        // as and only skips the event wiring for such a child.
        var view = (View)child;
        view.MeasureInvalidated += OnChildMeasureInvalidated;
        if (ShouldInvalidateOnChildAdded(view)) InvalidateLayout();
    }

    protected override void OnChildRemoved(Element child)
    {
        base.OnChildRemoved(child);
        var view = (View)child;
        view.MeasureInvalidated -= OnChildMeasureInvalidated;
        if (ShouldInvalidateOnChildRemoved(view)) InvalidateLayout();
    }

    void OnChildMeasureInvalidated(object sender, EventArgs e) => InvalidateLayout();

    internal void AddChild(Element child, bool add)
    {
        if (add) { InternalChildren.Add(child); OnChildAdded(child); }
        else { InternalChildren.Remove(child); OnChildRemoved(child); }
    }
}

public abstract partial class Layout<T> : Layout where T : View
{
    readonly ObservableCollection<T> children = new ObservableCollection<T>();

    protected Layout() => children.CollectionChanged += (s, e) =>
    {
        if (e.OldItems != null) foreach (T v in e.OldItems) AddChild(v, false);
        if (e.NewItems != null) foreach (T v in e.NewItems) AddChild(v, true);
    };

    public IList<T> Children => children;
}

public partial class ContentView : Layout
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentView, View>("Content", null, (b, o, n) =>
    {
        if (o != null) ((Layout)b).AddChild((View)o, false);
        if (n != null) ((Layout)b).AddChild((View)n, true);
    });

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    protected override void LayoutChildren(double x, double y, double width, double height) => Content?.Layout(new Rectangle(x, y, width, height));
}

public enum StackOrientation { Vertical, Horizontal }

// Children one after another at their measured heights (vertical) or widths (horizontal), 6 apart.
public partial class StackLayout : Layout<View>
{
    public static readonly BindableProperty OrientationProperty = BindableProperty.Of<StackLayout, StackOrientation>("Orientation");

    public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

    Size Stack(double width, double height, bool place)
    {
        bool vertical = Orientation == StackOrientation.Vertical;
        double x = 0, y = 0, w = 0, h = 0;
        foreach (View child in Children)
        {
            if (!child.IsVisible) continue;
            Size s = child.Measure(width, height).Request;
            double cw = Math.Max(0, s.Width), ch = Math.Max(0, s.Height);
            if (place) child.Layout(vertical ? new Rectangle(0, y, width, ch) : new Rectangle(x, 0, cw, height));
            // The gap is fixed at 6, the default of Xamarin.Forms' Spacing property, and
            // children's LayoutOptions are not applied, so no child expands into spare room.
            x += cw + 6;
            y += ch + 6;
            w = Math.Max(w, cw);
            h = Math.Max(h, ch);
        }
        return vertical ? new Size(w, Math.Max(0, y - 6)) : new Size(Math.Max(0, x - 6), h);
    }

    protected override void LayoutChildren(double x, double y, double width, double height) => Stack(width, height, true);

    protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint) =>
        new SizeRequest(Stack(widthConstraint, heightConstraint, false));
}
