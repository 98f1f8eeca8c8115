// Stand-in for Xamarin.Forms Element, VisualElement and View (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms;

public interface IEffectControlProvider
{
    void RegisterEffect(Effect effect);
}

public interface IVisualElementController
{
    void NativeSizeChanged();
}

public partial class ElementEventArgs : EventArgs
{
    public ElementEventArgs(Element element) => Element = element;
    public Element Element { get; }
}

public partial class Element : BindableObject
{
    IEffectControlProvider provider;

    public Element() => Effects.CollectionChanged += EffectsChanged;

    public Element Parent { get; set; }
    public ObservableCollection<Effect> Effects { get; } = new EffectList();
    public virtual IReadOnlyList<Element> LogicalChildren => new Element[0];
    public event EventHandler<ElementEventArgs> ChildAdded;
    public event EventHandler<ElementEventArgs> ChildRemoved;

    protected virtual void OnChildAdded(Element child)
    {
        child.Parent = this;
        ChildAdded?.Invoke(this, new ElementEventArgs(child));
    }

    protected virtual void OnChildRemoved(Element child)
    {
        child.Parent = null;
        ChildRemoved?.Invoke(this, new ElementEventArgs(child));
    }

    // The renderer sets itself here; every effect present or added later is registered with it.
    public IEffectControlProvider EffectControlProvider
    {
        get => provider;
        set
        {
            foreach (Effect e in Effects) e.SendDetached();
            provider = value;
            if (value != null) foreach (Effect e in Effects) value.RegisterEffect(e);
        }
    }

    void EffectsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null) foreach (Effect effect in e.OldItems) { effect.SendDetached(); effect.Element = null; }
        if (e.NewItems != null) foreach (Effect effect in e.NewItems) { effect.Element = this; provider?.RegisterEffect(effect); }
    }

    public void SetValueFromRenderer(BindableProperty property, object value) => SetValueCore(property, value);
    public void SetValueFromRenderer(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value);

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        foreach (Effect e in new List<Effect>(Effects)) e.SendOnElementPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}

// Clear removes the effects one by one, so each is detached.
sealed class EffectList : ObservableCollection<Effect>
{
    protected override void ClearItems()
    {
        while (Count > 0) RemoveAt(Count - 1);
    }
}

public partial class FocusEventArgs : EventArgs
{
    public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
    public VisualElement VisualElement { get; }
    public bool IsFocused { get; }
}

public partial class VisualElement : Element, IVisualElementController
{
    static BindablePropertyKey Key(string name, double value) => BindableProperty.CreateReadOnly(name, typeof(double), typeof(VisualElement), value);
    static void Remeasure(BindableObject b, object o, object n) => ((VisualElement)b).NativeSizeChanged();

    public static readonly BindablePropertyKey XPropertyKey = Key("X", 0), YPropertyKey = Key("Y", 0), WidthPropertyKey = Key("Width", -1),
        HeightPropertyKey = Key("Height", -1), IsFocusedPropertyKey = BindableProperty.CreateReadOnly("IsFocused", typeof(bool), typeof(VisualElement),
            propertyChanged: (b, o, n) => ((VisualElement)b).OnFocusChanged((bool)n));
    /// <summary>
    /// This stub does not clamp Opacity. Xamarin.Forms coerces it into the range 0 to 1, so setting
    /// 1.5 there reads back as 1 but here stays 1.5.
    /// </summary>
    public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty, YProperty = YPropertyKey.BindableProperty,
        WidthProperty = WidthPropertyKey.BindableProperty, HeightProperty = HeightPropertyKey.BindableProperty,
        IsFocusedProperty = IsFocusedPropertyKey.BindableProperty,
        WidthRequestProperty = BindableProperty.Of<VisualElement, double>("WidthRequest", -1d, Remeasure),
        HeightRequestProperty = BindableProperty.Of<VisualElement, double>("HeightRequest", -1d, Remeasure),
        MinimumHeightRequestProperty = BindableProperty.Of<VisualElement, double>("MinimumHeightRequest", -1d, Remeasure),
        IsEnabledProperty = BindableProperty.Of<VisualElement, bool>("IsEnabled", true),
        IsVisibleProperty = BindableProperty.Of<VisualElement, bool>("IsVisible", true),
        OpacityProperty = BindableProperty.Of<VisualElement, double>("Opacity", 1d),
        BackgroundColorProperty = BindableProperty.Of<VisualElement, Color>("BackgroundColor", Color.Default);

    INavigation navigation;

    public double X => (double)GetValue(XProperty);
    public double Y => (double)GetValue(YProperty);
    public double Width => (double)GetValue(WidthProperty);
    public double Height => (double)GetValue(HeightProperty);
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
    public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public bool IsFocused => (bool)GetValue(IsFocusedProperty);
    public Rectangle Bounds => new Rectangle(X, Y, Width, Height);

    public INavigation Navigation
    {
        get => navigation ?? (Parent as VisualElement)?.Navigation;
        internal set => navigation = value;
    }

    public event EventHandler MeasureInvalidated;
    public event EventHandler<FocusEventArgs> Focused;
    public event EventHandler<FocusEventArgs> Unfocused;
    /// <summary>
    /// Nothing in this stub raises this event, and there is no Focus or Unfocus method. In
    /// Xamarin.Forms, Focus() raises it for the renderer and returns the args' Result.
    /// </summary>
    public event EventHandler<FocusRequestArgs> FocusChangeRequested;

    public void Layout(Rectangle bounds)
    {
        if (bounds == Bounds) return;
        bool sized = bounds.Width != Width || bounds.Height != Height;
        SetValueCore(XProperty, bounds.X);
        SetValueCore(YProperty, bounds.Y);
        SetValueCore(WidthProperty, bounds.Width);
        SetValueCore(HeightProperty, bounds.Height);
        // Only OnSizeAllocated runs here when the size changes. Xamarin.Forms also raises a
        // SizeChanged event, and this stub does not declare one.
        if (sized) OnSizeAllocated(bounds.Width, bounds.Height);
    }

    protected virtual void OnSizeAllocated(double width, double height) { }

    // The platform's size of the element (its renderer's GetDesiredSize), overridden by the requests.
    public SizeRequest Measure(double widthConstraint, double heightConstraint)
    {
        SizeRequest r = OnSizeRequest(widthConstraint, heightConstraint);
        Size req = r.Request;
        if (WidthRequest >= 0) req.Width = WidthRequest;
        // This stub leaves the result's Minimum as the platform gave it. Xamarin.Forms' Measure
        // also applies MinimumWidthRequest and MinimumHeightRequest to Minimum.
        if (HeightRequest >= 0) req.Height = HeightRequest;
        return r with { Request = req };
    }

    protected virtual SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint) =>
        Device.PlatformServices?.GetNativeSize(this, widthConstraint, heightConstraint) ?? new SizeRequest(new Size(-1, -1));

    // The size the platform gives this element changed: its layout lays its children out again.
    public void NativeSizeChanged() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);

    void OnFocusChanged(bool focused) => (focused ? Focused : Unfocused)?.Invoke(this, new FocusEventArgs(this, focused));

    public partial class FocusRequestArgs : EventArgs
    {
        public bool Focus { get; set; }
        public bool Result { get; set; }
    }
}

public partial class View : VisualElement
{
}
