// Stand-in for Xamarin.Forms.Platform.iOS renderer base types: ElementChangedEventArgs, IVisualElementRenderer, VisualElementRenderer<T>, ViewRenderer<T,N>, VisualElementPackager, Platform, PlatformEffect.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CoreGraphics;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    public partial class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; private set; }
        public TElement NewElement { get; private set; }
    }

    public partial class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IDisposable, IRegisterable
    {
        VisualElement Element { get; }
        UIView NativeView { get; }
        UIViewController ViewController { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint);
        void SetElement(VisualElement element);
        void SetElementSize(Size size);
    }

    public partial class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            IVisualElementRenderer renderer;
            return element != null && renderers.TryGetValue(element, out renderer) ? renderer : null;
        }

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            renderers.Remove(element);
            if (renderer != null) renderers.Add(element, renderer);
        }

        // The renderer registered for the element's type or its nearest base type, else a plain container.
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            Type type = Registrar.Registered.GetHandlerType(element.GetType());
            var renderer = type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type)
                ? (IVisualElementRenderer)Activator.CreateInstance(type) : new DefaultRenderer();
            SetRenderer(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        internal static void RegisterEffect(Effect effect, UIView container, UIView control)
        {
            var platformEffect = effect as PlatformEffect;
            if (platformEffect == null) return;
            platformEffect.Container = container;
            platformEffect.Control = control;
            effect.SendAttached();
        }
    }

    public abstract partial class PlatformEffect : PlatformEffect<UIView, UIView> { }

    // Renders the element's children into the renderer's native view and follows children added and removed.
    public partial class VisualElementPackager : IDisposable
    {
        VisualElement element;

        public VisualElementPackager(IVisualElementRenderer renderer) { Renderer = renderer; }

        protected IVisualElementRenderer Renderer { get; private set; }

        public void Load()
        {
            element = Renderer.Element;
            element.ChildAdded += OnChildAdded;
            element.ChildRemoved += OnChildRemoved;
            foreach (Element child in element.LogicalChildren) Add(child as VisualElement);
        }

        void OnChildAdded(object sender, ElementEventArgs e) { Add(e.Element as VisualElement); }

        void OnChildRemoved(object sender, ElementEventArgs e)
        {
            var view = e.Element as VisualElement;
            IVisualElementRenderer renderer = Platform.GetRenderer(view);
            if (renderer == null) return;
            renderer.NativeView.RemoveFromSuperview();
            renderer.Dispose();
        }

        void Add(VisualElement view)
        {
            if (view == null || view is Page) return;
            IVisualElementRenderer existing = Platform.GetRenderer(view);
            if (existing != null && existing.NativeView.Superview == Renderer.NativeView) return;
            // New child views are appended with AddSubview, and ChildrenReordered is not followed,
            // so native z-order follows the order children arrive; the Xamarin.Forms packager
            // keeps the native order in step with the logical children.
            Renderer.NativeView.AddSubview(Platform.CreateRenderer(view).NativeView);
        }

        public void Dispose()
        {
            if (element == null) return;
            element.ChildAdded -= OnChildAdded;
            element.ChildRemoved -= OnChildRemoved;
            foreach (Element child in element.LogicalChildren)
            {
                var view = child as VisualElement;
                IVisualElementRenderer renderer = Platform.GetRenderer(view);
                if (renderer != null && renderer.NativeView.Superview == Renderer.NativeView) renderer.Dispose();
            }
            element = null;
        }
    }

    public partial class VisualElementRenderer<TElement> : UIView, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        VisualElementPackager packager;

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element { get { return Element; } }
        public UIView NativeView { get { return this; } }
        public virtual UIViewController ViewController { get { return null; } }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) { SetElement((TElement)element); }

        public void SetElement(TElement element)
        {
            TElement oldElement = Element;
            Element = element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= HandlePropertyChanged;
                oldElement.EffectControlProvider = null;
            }
            if (element != null)
            {
                if (element.BackgroundColor != Color.Default) SetBackgroundColor(element.BackgroundColor);
                if (packager == null)
                {
                    packager = new VisualElementPackager(this);
                    packager.Load();
                }
                element.PropertyChanged += HandlePropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element == null) return;
            Track();
            element.EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        /// <summary>
        /// Only these six properties move or show the native view in this stub; the Xamarin.Forms
        /// VisualElementTracker also applies rotation, scale, translation and anchor changes, which
        /// are ignored here.
        /// </summary>
        static readonly string[] tracked = { "X", "Y", "Width", "Height", "IsVisible", "Opacity" };

        void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Array.IndexOf(tracked, e.PropertyName) >= 0) Track();
            OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName) SetBackgroundColor(Element.BackgroundColor);
        }

        // The tracker's part: the native view sits, shows and fades where and as the Forms element says.
        void Track()
        {
            Hidden = !Element.IsVisible;
            Alpha = (nfloat)Element.Opacity;
            var frame = new CGRect(Element.X, Element.Y, Element.Width, Element.Height);
            if (Element.Width < 0 || Element.Height < 0 || Frame == frame) return;
            Frame = frame;
            LayoutSubviews();
        }

        // A Forms view hosted straight in native views (no Forms parent) is laid out at its native frame.
        public override void LayoutSubviews()
        {
            base.LayoutSubviews();
            if (Element != null && !(Element.Parent is VisualElement)) Element.Layout(Frame.ToRectangle());
        }

        protected virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color == Color.Default ? null : color.ToUIColor();
        }

        public virtual SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            return NativeView.GetSizeRequest(widthConstraint, heightConstraint);
        }

        public void SetElementSize(Size size)
        {
            Element.Layout(new Rectangle(Element.X, Element.Y, size.Width, size.Height));
        }

        void IEffectControlProvider.RegisterEffect(Effect effect) { OnRegisterEffect(effect); }

        internal virtual void OnRegisterEffect(Effect effect) { Platform.RegisterEffect(effect, this, this); }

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

    internal partial class DefaultRenderer : VisualElementRenderer<VisualElement> { }

    public partial class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : UIView
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView uiview)
        {
            if (Control != null && Control != uiview) Control.RemoveFromSuperview();
            Control = uiview;
            if (Element.BackgroundColor != Color.Default) SetBackgroundColor(Element.BackgroundColor);
            UpdateIsEnabled();
            AddSubview(uiview);
            uiview.Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            UpdateIsEnabled();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) UpdateIsEnabled();
        }

        void UpdateIsEnabled()
        {
            var control = Control as UIControl;
            if (control != null && Element != null) control.Enabled = Element.IsEnabled;
        }

        protected override void SetBackgroundColor(Color color)
        {
            if (Control == null) return;
            Control.BackgroundColor = color == Color.Default ? null : color.ToUIColor();
        }

        public override void LayoutSubviews()
        {
            base.LayoutSubviews();
            if (Control != null) Control.Frame = new CGRect(0, 0, Bounds.Width, Bounds.Height);
        }

        public override SizeRequest GetDesiredSize(double widthConstraint, double heightConstraint)
        {
            return Control == null ? base.GetDesiredSize(widthConstraint, heightConstraint) : Control.GetSizeRequest(widthConstraint, heightConstraint);
        }

        internal override void OnRegisterEffect(Effect effect) { Platform.RegisterEffect(effect, this, Control); }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && Control != null)
            {
                Control.RemoveFromSuperview();
                Control.Dispose();
                Control = null;
            }
        }
    }

    public partial class ViewRenderer : ViewRenderer<View, UIView> { }
}
