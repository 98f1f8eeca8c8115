// Stand-in for UIKit's text views (UILabel, UITextField, UITextView) and text types (Xamarin.iOS).
// Attributed text is kept in step with Text; sizes are estimated from the font size and characters.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit;

public partial class UILabel : UIView
{
    string text;
    NSAttributedString attributed;
    UIFont font = UIFont.SystemFontOfSize(17);
    /// <summary>
    /// Starts at Left here, where a UIKit label's default alignment is Natural.
    /// </summary>
    UITextAlignment alignment;

    public UILabel() { }
    public UILabel(CGRect frame) : base(frame) { }
    public UILabel(NSCoder coder) : base(coder) { }

    public virtual string Text { get => text; set { text = value; attributed = null; SetNeedsDisplay(); } }

    public NSAttributedString AttributedText
    {
        get => new NSAttributedString(attributed ?? new NSAttributedString(text ?? ""));
        set { attributed = value == null ? null : new NSMutableAttributedString(value); text = value?.Value; SetNeedsDisplay(); }
    }

    public UIFont Font { get => font; set { font = value ?? UIFont.SystemFontOfSize(17); SetNeedsDisplay(); } }
    public UIColor TextColor { get; set; } = UIColor.Black;
    public UITextAlignment TextAlignment { get => alignment; set { alignment = value; SetNeedsDisplay(); } }
    public nint Lines { get; set; } = 1;
    public UILineBreakMode LineBreakMode { get; set; } = UILineBreakMode.TailTruncation;

    public override void Draw(CGRect rect) => DrawText(rect);
    /// <summary>
    /// Draws nothing in this stub, unlike UIKit, which renders the label's text into rect; a
    /// subclass that overrides DrawText and calls base gets no text drawn.
    /// </summary>
    public virtual void DrawText(CGRect rect) { }

    public virtual CGRect TextRectForBounds(CGRect bounds, nint numberOfLines)
    {
        var size = NSString.Measure(text, font, bounds.Width > 0 ? bounds.Width : 100000);
        nfloat max = numberOfLines > 0 ? font.LineHeight * numberOfLines : size.Height;
        size.Height = (nfloat)Math.Ceiling((double)(size.Height < max ? size.Height : max));
        return new CGRect(bounds.Location, size);
    }

    public override CGSize SizeThatFits(CGSize size) => TextRectForBounds(new CGRect(CGPoint.Empty, size), Lines).Size;
    public override CGSize IntrinsicContentSize => SizeThatFits(CGSize.Empty);
    internal override string ScreenText => text;
}

public partial class UITextField : UIControl
{
    string text;
    NSAttributedString attributed;

    public UITextField() { }
    public UITextField(CGRect frame) : base(frame) { }

    public virtual string Text { get => text ?? ""; set { text = value; attributed = null; } }

    public NSAttributedString AttributedText
    {
        get => new NSMutableAttributedString(attributed ?? new NSAttributedString(Text));
        set { attributed = value == null ? null : new NSMutableAttributedString(value); text = value?.Value; }
    }

    public string Placeholder { get; set; }
    public UIFont Font { get; set; } = UIFont.SystemFontOfSize(17);
    public UIColor TextColor { get; set; } = UIColor.Black;
    public UITextAlignment TextAlignment { get; set; } = UITextAlignment.Natural;
    public bool SecureTextEntry { get; set; }
    public UIView InputView { get; set; }
    public UIView InputAccessoryView { get; set; }
    public virtual UITextRange SelectedTextRange { get; set; }
    public event EventHandler Started, Ended;

    // A rounded-rect field draws a white background.
    UITextBorderStyle border;
    public UITextBorderStyle BorderStyle
    {
        get => border;
        set { border = value; if (value == UITextBorderStyle.RoundedRect && BackgroundColor == null) BackgroundColor = UIColor.White; }
    }

    public override bool CanBecomeFirstResponder => Enabled;

    public override bool BecomeFirstResponder()
    {
        if (IsFirstResponder) return true;
        if (!base.BecomeFirstResponder()) return false;
        SendActionForControlEvents(UIControlEvent.EditingDidBegin);
        Started?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public override bool ResignFirstResponder()
    {
        bool was = IsFirstResponder;
        base.ResignFirstResponder();
        if (!was) return true;
        SendActionForControlEvents(UIControlEvent.EditingDidEnd);
        Ended?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public virtual bool ShouldChangeTextInRange(UITextRange inRange, string replacementText) => true;

    // The user types (UIKeyInput): the text grows and EditingChanged is raised.
    public virtual void InsertText(string text)
    {
        if (!ShouldChangeTextInRange(SelectedTextRange, text)) return;
        // Appends at the end whatever SelectedTextRange holds, unlike UIKit, which puts the typed
        // text in place of the selection or at the caret.
        Text = Text + text;
        SendActionForControlEvents(UIControlEvent.EditingChanged);
    }

    public override CGSize SizeThatFits(CGSize size)
    {
        var s = NSString.Measure(string.IsNullOrEmpty(Text) ? Placeholder : Text, Font, 100000);
        return new CGSize(s.Width, Math.Ceiling((double)Font.LineHeight));
    }

    public override CGSize IntrinsicContentSize => SizeThatFits(CGSize.Empty);
    internal override string ScreenText => string.IsNullOrEmpty(Text) && Placeholder != null ? "[" + Placeholder + "]" : Text;
}

public partial class UITextView : UIScrollView
{
    string text;

    public UITextView() { }
    public UITextView(CGRect frame) : base(frame) { }

    public virtual string Text { get => text ?? ""; set => text = value; }
    /// <summary>
    /// The getter gives the plain characters with no attributes and the setter keeps only the
    /// characters. In UIKit, the attributed text carries the view's font and colour, and setting it
    /// keeps its attributes.
    /// </summary>
    public NSAttributedString AttributedText { get => new NSMutableAttributedString(Text); set => text = value?.Value; }
    public UIFont Font { get; set; } = UIFont.SystemFontOfSize(12);
    public UIColor TextColor { get; set; } = UIColor.Black;
    public UITextAlignment TextAlignment { get; set; } = UITextAlignment.Natural;
    public bool Editable { get; set; } = true;
    public UIView InputView { get; set; }
    public UIView InputAccessoryView { get; set; }
    public event EventHandler Changed, Started, Ended;

    public override bool CanBecomeFirstResponder => Editable;

    public override bool BecomeFirstResponder()
    {
        if (IsFirstResponder) return true;
        if (!base.BecomeFirstResponder()) return false;
        Started?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public override bool ResignFirstResponder()
    {
        bool was = IsFirstResponder;
        base.ResignFirstResponder();
        if (was) Ended?.Invoke(this, EventArgs.Empty);
        return true;
    }

    // The user types (UIKeyInput).
    public virtual void InsertText(string text)
    {
        if (!Editable) return;
        // Always appends at the end, unlike UIKit, which inserts at the caret or replaces the
        // selected range.
        Text = Text + text;
        ContentSize = SizeThatFits(new CGSize(Frame.Width, 0));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public override CGSize SizeThatFits(CGSize size)
    {
        var s = NSString.Measure(Text.Length == 0 ? " " : Text, Font, size.Width > 16 ? size.Width - 10 : 100000);
        return new CGSize(size.Width > 0 ? size.Width : s.Width + 10, s.Height + 16);
    }

    internal override string ScreenText => Text;
}

public partial class UITextRange : NSObject { }

public static partial class UIStringDrawing
{
    public static CGSize StringSize(this string str, UIFont font) => NSString.Measure(str, font, 100000);
}

public partial class UIFont : NSObject
{
    // The faces this stand-in knows: family -> face names (family without spaces + suffix).
    static readonly string[] families = { ".SF UI Text", "Helvetica Neue", "Helvetica", "Arial", "Courier New", "Georgia", "Times New Roman", "Verdana" };
    static readonly string[] faces = { "", "-Regular", "-Bold", "-Italic", "-BoldItalic" };

    UIFont(string name, string family, nfloat size) { Name = name; FamilyName = family; PointSize = size; }

    public string Name { get; }
    public string FamilyName { get; }
    public nfloat PointSize { get; }
    /// <summary>
    /// A fixed 1.2 times the point size here, so a 17-point font gives 20.4. UIKit takes the line
    /// height from the face's own metrics.
    /// </summary>
    public nfloat LineHeight => PointSize * 1.2f;
    public static nfloat LabelFontSize => 17;
    public static nfloat ButtonFontSize => 18;

    public static UIFont FromName(string name, nfloat size)
    {
        // Only the eight families listed, with the five listed face suffixes, resolve here; any
        // other name gives null. iOS also finds its other installed fonts and the app's registered
        // ones.
        foreach (var family in families)
        {
            if (name == family) return new UIFont(family.Replace(" ", ""), family, size);
            var key = family.Replace(" ", "");
            if (name != null && name.StartsWith(key) && Array.IndexOf(faces, name.Substring(key.Length)) >= 0)
                return new UIFont(name, family, size);
        }
        return null;
    }

    public static UIFont SystemFontOfSize(nfloat size) => FromName(".SFUIText", size);
    public static UIFont BoldSystemFontOfSize(nfloat size) => FromName(".SFUIText-Bold", size);
    public static UIFont ItalicSystemFontOfSize(nfloat size) => FromName(".SFUIText-Italic", size);
    public UIFont WithSize(nfloat size) => new UIFont(Name, FamilyName, size);

    public override bool Equals(object obj) => obj is UIFont f && f.Name == Name && f.PointSize == PointSize;
    public override int GetHashCode() => HashCode.Combine(Name, PointSize);
}

public partial class UIColor : NSObject
{
    readonly nfloat r, g, b, a;

    UIColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
    {
        // Components are clamped into 0..1 here, so a red of 1.2 becomes 1. UIKit keeps values
        // outside that range as extended-range sRGB colour.
        static nfloat C(nfloat v) => v < 0 ? 0 : v > 1 ? 1 : v;
        r = C(red); g = C(green); b = C(blue); a = C(alpha);
    }

    public static UIColor FromRGB(nfloat red, nfloat green, nfloat blue) => new UIColor(red, green, blue, 1);
    public static UIColor FromRGB(int red, int green, int blue) => new UIColor(red / 255f, green / 255f, blue / 255f, 1);
    public static UIColor FromRGBA(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new UIColor(red, green, blue, alpha);
    public static UIColor FromRGBA(int red, int green, int blue, int alpha) => new UIColor(red / 255f, green / 255f, blue / 255f, alpha / 255f);
    public static UIColor FromWhiteAlpha(nfloat white, nfloat alpha) => new UIColor(white, white, white, alpha);
    public static UIColor FromPatternImage(UIImage image) => new UIColor(0, 0, 0, 1) { PatternImage = image };

    public UIImage PatternImage { get; private set; } // stand-in: a pattern colour's image

    public static UIColor Clear => new UIColor(0, 0, 0, 0);
    public static UIColor Black => new UIColor(0, 0, 0, 1);
    public static UIColor White => new UIColor(1, 1, 1, 1);
    public static UIColor Gray => new UIColor(0.5f, 0.5f, 0.5f, 1);
    public static UIColor LightGray => new UIColor(2 / 3f, 2 / 3f, 2 / 3f, 1);
    public static UIColor Red => new UIColor(1, 0, 0, 1);
    public static UIColor Green => new UIColor(0, 1, 0, 1);
    public static UIColor Blue => new UIColor(0, 0, 1, 1);
    public static UIColor Yellow => new UIColor(1, 1, 0, 1);
    public static UIColor Orange => new UIColor(1, 0.5f, 0, 1);

    public CGColor CGColor => new CGColor(r, g, b, a);
    public UIColor ColorWithAlpha(nfloat alpha) => new UIColor(r, g, b, alpha) { PatternImage = PatternImage };
    public void GetRGBA(out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha) { red = r; green = g; blue = b; alpha = a; }

    public override bool Equals(object obj) => obj is UIColor c && c.r == r && c.g == g && c.b == b && c.a == a && c.PatternImage == PatternImage;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => $"UIDeviceRGBColorSpace {r:0.###} {g:0.###} {b:0.###} {a:0.###}";
}

public partial class UIStringAttributes
{
    public UIFont Font { get; set; }
    public UIColor ForegroundColor { get; set; }
    public UIColor BackgroundColor { get; set; }
    public NSUnderlineStyle? UnderlineStyle { get; set; }
}

public static partial class UIStringAttributeKey
{
    public static readonly NSString Font = new NSString("NSFont");
    public static readonly NSString ForegroundColor = new NSString("NSColor");
    public static readonly NSString BackgroundColor = new NSString("NSBackgroundColor");
    public static readonly NSString UnderlineStyle = new NSString("NSUnderline");
}

public enum UITextAlignment : long { Left, Center, Right, Justified, Natural }
public enum UILineBreakMode : long { WordWrap, CharacterWrap, Clip, HeadTruncation, TailTruncation, MiddleTruncation }
public enum UITextBorderStyle : long { None, Line, Bezel, RoundedRect }
