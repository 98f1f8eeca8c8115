// Stand-in for Xamarin.Forms controls: Label, Button, Image, Entry, Editor, DatePicker, TimePicker, Switch, WebView (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms;

// Font and its parts (FontFamily, FontSize, FontAttributes), kept in step as the real controls do.
static class FontElement
{
    [ThreadStatic] static bool syncing;

    public static readonly BindableProperty FontProperty = BindableProperty.Of<Element, Font>("Font", null, (b, o, n) => Sync(() =>
        {
            var font = (Font)n;
            b.SetValue(FontFamilyProperty, font.FontFamily);
            b.SetValue(FontSizeProperty, font.UseNamedSize ? DefaultSize(b) : font.FontSize);
            b.SetValue(FontAttributesProperty, font.FontAttributes);
        })),
        FontFamilyProperty = BindableProperty.Of<Element, string>("FontFamily", null, Update),
        FontSizeProperty = BindableProperty.Of<Element, double>("FontSize", -1d, Update, DefaultSize),
        FontAttributesProperty = BindableProperty.Of<Element, FontAttributes>("FontAttributes", null, Update);

    static object DefaultSize(BindableObject b) => Device.PlatformServices != null ? Device.GetNamedSize(NamedSize.Default, b.GetType()) : -1d;

    static void Update(BindableObject b, object o, object n) => Sync(() => b.SetValue(FontProperty,
        Font.OfSize((string)b.GetValue(FontFamilyProperty), Math.Max(0, (double)b.GetValue(FontSizeProperty))).WithAttributes((FontAttributes)b.GetValue(FontAttributesProperty))));

    static void Sync(Action action)
    {
        if (syncing) return;
        syncing = true;
        try { action(); } finally { syncing = false; }
    }
}

public partial class FormattedString
{
    public IList<Span> Spans { get; } = new List<Span>();
    public override string ToString() => string.Concat(Spans);
}

public partial class Span
{
    public string Text { get; set; }
    public override string ToString() => Text;
}

public partial class Label : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Of<Label, string>("Text"),
        FormattedTextProperty = BindableProperty.Of<Label, FormattedString>("FormattedText"),
        TextColorProperty = BindableProperty.Of<Label, Color>("TextColor", Color.Default),
        HorizontalTextAlignmentProperty = BindableProperty.Of<Label, TextAlignment>("HorizontalTextAlignment"),
        FontProperty = FontElement.FontProperty, FontSizeProperty = FontElement.FontSizeProperty,
        FontAttributesProperty = FontElement.FontAttributesProperty, FontFamilyProperty = FontElement.FontFamilyProperty;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
}

public interface IButtonController
{
    void SendClicked();
}

public partial class Button : View, IButtonController
{
    public static readonly BindableProperty TextProperty = BindableProperty.Of<Button, string>("Text"),
        TextColorProperty = BindableProperty.Of<Button, Color>("TextColor", Color.Default),
        ImageProperty = BindableProperty.Of<Button, FileImageSource>("Image"),
        FontProperty = FontElement.FontProperty, FontSizeProperty = FontElement.FontSizeProperty,
        FontAttributesProperty = FontElement.FontAttributesProperty, FontFamilyProperty = FontElement.FontFamilyProperty;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public FileImageSource Image { get => (FileImageSource)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }
    public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

    public event EventHandler Clicked;

    /// <summary>
    /// This stub button has no Command and raises Clicked only while IsEnabled. The Xamarin.Forms
    /// button also executes its Command with CommandParameter when clicked.
    /// </summary>
    public void SendClicked()
    {
        if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public partial class Image : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Of<Image, ImageSource>("Source"),
        AspectProperty = BindableProperty.Of<Image, Aspect>("Aspect");

    public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
}

public partial class Entry : View
{
    /// <summary>
    /// Setting Text here raises only the property-change events. The Xamarin.Forms Entry also
    /// raises TextChanged and has a Completed event, and this stub has neither.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Of<Entry, string>("Text"),
        TextColorProperty = BindableProperty.Of<Entry, Color>("TextColor", Color.Default),
        PlaceholderProperty = BindableProperty.Of<Entry, string>("Placeholder"),
        IsPasswordProperty = BindableProperty.Of<Entry, bool>("IsPassword"),
        HorizontalTextAlignmentProperty = BindableProperty.Of<Entry, TextAlignment>("HorizontalTextAlignment"),
        FontSizeProperty = FontElement.FontSizeProperty, FontAttributesProperty = FontElement.FontAttributesProperty,
        FontFamilyProperty = FontElement.FontFamilyProperty;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
}

public partial class Editor : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Of<Editor, string>("Text"),
        TextColorProperty = BindableProperty.Of<Editor, Color>("TextColor", Color.Default),
        FontSizeProperty = FontElement.FontSizeProperty, FontAttributesProperty = FontElement.FontAttributesProperty,
        FontFamilyProperty = FontElement.FontFamilyProperty;

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }

    public event EventHandler Completed;

    public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
}

public partial class DatePicker : View
{
    /// <summary>
    /// This stub does not clamp Date to MinimumDate and has no maximum date or DateSelected event.
    /// Xamarin.Forms coerces Date into that range and raises DateSelected when it changes.
    /// </summary>
    public static readonly BindableProperty DateProperty = BindableProperty.Of<DatePicker, DateTime>("Date", null, null, b => DateTime.Today),
        FormatProperty = BindableProperty.Of<DatePicker, string>("Format", "d"),
        MinimumDateProperty = BindableProperty.Of<DatePicker, DateTime>("MinimumDate", new DateTime(1900, 1, 1)),
        TextColorProperty = BindableProperty.Of<DatePicker, Color>("TextColor", Color.Default);

    public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
}

public partial class TimePicker : View
{
    /// <summary>
    /// This stub does no range check on Time and stores any TimeSpan. Xamarin.Forms rejects a
    /// negative time, or one of 24 hours or more, with an ArgumentException.
    /// </summary>
    public static readonly BindableProperty TimeProperty = BindableProperty.Of<TimePicker, TimeSpan>("Time"),
        FormatProperty = BindableProperty.Of<TimePicker, string>("Format", "t"),
        TextColorProperty = BindableProperty.Of<TimePicker, Color>("TextColor", Color.Default);

    public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
    public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
}

public partial class Switch : View
{
    /// <summary>
    /// This stub has no Toggled event, so only PropertyChanged reports a change. In Xamarin.Forms,
    /// a change of IsToggled also raises Switch.Toggled.
    /// </summary>
    public static readonly BindableProperty IsToggledProperty = BindableProperty.Of<Switch, bool>("IsToggled");

    public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
}

public abstract partial class WebViewSource : BindableObject
{
}

public partial class UrlWebViewSource : WebViewSource
{
    /// <summary>
    /// Here Url is a plain property, so changing it notifies nothing. In Xamarin.Forms, Url is
    /// bindable and a change raises the source's SourceChanged, which makes the WebView reload.
    /// </summary>
    public string Url { get; set; }
}
