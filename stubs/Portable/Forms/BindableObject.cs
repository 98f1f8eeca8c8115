// Stand-in for Xamarin.Forms.BindableObject and BindableProperty (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource }

public partial class BindableProperty
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public string PropertyName { get; private init; }
    public Type ReturnType { get; private init; }
    public Type DeclaringType { get; private init; }
    public object DefaultValue { get; private init; }
    public bool IsReadOnly { get; private set; }
    internal BindingPropertyChangedDelegate Changed;
    internal BindingPropertyChangingDelegate Changing;
    internal CreateDefaultValueDelegate Creator;

    /// <summary>
    /// This stub accepts validateValue, coerceValue and defaultBindingMode but ignores them, so no
    /// value is checked or coerced. Xamarin.Forms checks validateValue on SetValue, rejects a
    /// failing value with an ArgumentException, and applies coerceValue before storing.
    /// </summary>
    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null,
        BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
        object coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
    {
        if (defaultValue == null && returnType.IsValueType) defaultValue = Activator.CreateInstance(returnType);
        return new BindableProperty
        {
            PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
            Changed = propertyChanged, Changing = propertyChanging, Creator = defaultValueCreator
        };
    }

    public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWayToSource, object validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
    {
        BindableProperty p = Create(propertyName, returnType, declaringType, defaultValue, propertyChanged: propertyChanged);
        p.IsReadOnly = true;
        return new BindablePropertyKey { BindableProperty = p };
    }

    internal static BindableProperty Of<TOwner, T>(string name, object defaultValue = null, BindingPropertyChangedDelegate changed = null,
        CreateDefaultValueDelegate creator = null) =>
        Create(name, typeof(T), typeof(TOwner), defaultValue, propertyChanged: changed, defaultValueCreator: creator);

    // A boxed number of another type (SetValue(WidthRequestProperty, 40)) is converted, as the real one does.
    internal object Convert(object value)
    {
        Type t = Nullable.GetUnderlyingType(ReturnType) ?? ReturnType;
        if (value == null || t.IsInstanceOfType(value) || !t.IsPrimitive || !(value is IConvertible)) return value;
        return System.Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
    }
}

public sealed partial class BindablePropertyKey
{
    internal BindablePropertyKey() { }
    public BindableProperty BindableProperty { get; internal init; }
}

public abstract partial class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();

    public event PropertyChangedEventHandler PropertyChanged;
    public event PropertyChangingEventHandler PropertyChanging;

    /// <summary>
    /// In this stub this is a plain stored value: setting it neither reaches child elements nor
    /// raises BindingContextChanged. In Xamarin.Forms, children inherit the context and the event
    /// is raised.
    /// </summary>
    public object BindingContext { get; set; }

    public object GetValue(BindableProperty property)
    {
        object value;
        if (values.TryGetValue(property, out value)) return value;
        return property.Creator != null ? values[property] = property.Creator(this) : property.DefaultValue;
    }

    public void SetValue(BindableProperty property, object value)
    {
        if (property.IsReadOnly) throw new InvalidOperationException(property.PropertyName + " is read-only");
        SetValueCore(property, value);
    }

    public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value);

    internal void SetValueCore(BindableProperty property, object value)
    {
        value = property.Convert(value);
        object old = GetValue(property);
        if (Equals(old, value)) return;
        OnPropertyChanging(property.PropertyName);
        property.Changing?.Invoke(this, old, value);
        values[property] = value;
        OnPropertyChanged(property.PropertyName);
        property.Changed?.Invoke(this, old, value);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
}
