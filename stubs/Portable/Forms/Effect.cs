// Stand-in for Xamarin.Forms Effect, PlatformEffect and the ExportRenderer/ExportEffect/ResolutionGroupName attributes (Xamarin.Forms 2.x).
using System;
using System.ComponentModel;

namespace Xamarin.Forms;

public abstract partial class Effect
{
    internal Effect() { }

    public Element Element { get; internal set; }

    public bool IsAttached { get; private set; }

    // The effect registered (ExportEffect) under "Group.Name", or one doing nothing.
    public static Effect Resolve(string name)
    {
        Type type;
        return Internals.Registrar.Effects.TryGetValue(name, out type) ? (Effect)Activator.CreateInstance(type) : new NullEffect();
    }

    protected abstract void OnAttached();
    protected abstract void OnDetached();

    public void SendAttached()
    {
        if (!IsAttached) OnAttached();
        IsAttached = true;
    }

    public void SendDetached()
    {
        if (IsAttached) OnDetached();
        IsAttached = false;
    }

    internal virtual void SendOnElementPropertyChanged(PropertyChangedEventArgs args) { }
}

sealed class NullEffect : Effect
{
    protected override void OnAttached() { }
    protected override void OnDetached() { }
}

public abstract partial class PlatformEffect<TContainer, TControl> : Effect where TContainer : class where TControl : class
{
    public TContainer Container { get; set; }
    public TControl Control { get; set; }

    protected virtual void OnElementPropertyChanged(PropertyChangedEventArgs args) { }

    internal override void SendOnElementPropertyChanged(PropertyChangedEventArgs args)
    {
        if (IsAttached) OnElementPropertyChanged(args);
    }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed partial class ExportRendererAttribute : Attribute
{
    public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
    public Type HandlerType { get; }
    public Type TargetType { get; }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed partial class ExportEffectAttribute : Attribute
{
    public ExportEffectAttribute(Type effectType, string uniqueName) { Type = effectType; Id = uniqueName; }
    public Type Type { get; }
    public string Id { get; }
}

[AttributeUsage(AttributeTargets.Assembly)]
public sealed partial class ResolutionGroupNameAttribute : Attribute
{
    public ResolutionGroupNameAttribute(string name) => ShortName = name;
    public string ShortName { get; }
}
