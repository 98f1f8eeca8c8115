// Stand-in for UIKit.UIControl and the controls (Xamarin.iOS): control events go to the targets added for them;
// SendActionForControlEvents raises them (a tap is TouchDown then TouchUpInside). No drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit;

public partial class UIControl : UIView
{
    readonly List<(EventHandler handler, UIControlEvent events)> targets = new List<(EventHandler, UIControlEvent)>();
    bool enabled = true, selected, highlighted;

    public UIControl() { }
    public UIControl(CGRect frame) : base(frame) { }

    public bool Enabled { get => enabled; set { enabled = value; StateChanged(); } }
    public bool Selected { get => selected; set { selected = value; StateChanged(); } }
    public bool Highlighted { get => highlighted; set { highlighted = value; StateChanged(); } }
    internal virtual void StateChanged() { }

    public UIControlState State =>
        (enabled ? 0 : UIControlState.Disabled) | (selected ? UIControlState.Selected : 0) | (highlighted ? UIControlState.Highlighted : 0);

    public UIControlContentHorizontalAlignment HorizontalAlignment { get; set; }
    public UIControlContentVerticalAlignment VerticalAlignment { get; set; }

    public void AddTarget(EventHandler notification, UIControlEvent events) => targets.Add((notification, events));
    public void RemoveTarget(EventHandler notification, UIControlEvent events) => targets.Remove((notification, events));

    public virtual void SendActionForControlEvents(UIControlEvent events)
    {
        foreach (var t in targets.ToArray())
            if ((t.events & events) != 0) t.handler?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler TouchDown { add => AddTarget(value, UIControlEvent.TouchDown); remove => RemoveTarget(value, UIControlEvent.TouchDown); }
    public event EventHandler TouchUpInside { add => AddTarget(value, UIControlEvent.TouchUpInside); remove => RemoveTarget(value, UIControlEvent.TouchUpInside); }
    public event EventHandler ValueChanged { add => AddTarget(value, UIControlEvent.ValueChanged); remove => RemoveTarget(value, UIControlEvent.ValueChanged); }
    public event EventHandler EditingDidBegin { add => AddTarget(value, UIControlEvent.EditingDidBegin); remove => RemoveTarget(value, UIControlEvent.EditingDidBegin); }
    public event EventHandler EditingChanged { add => AddTarget(value, UIControlEvent.EditingChanged); remove => RemoveTarget(value, UIControlEvent.EditingChanged); }
    public event EventHandler EditingDidEnd { add => AddTarget(value, UIControlEvent.EditingDidEnd); remove => RemoveTarget(value, UIControlEvent.EditingDidEnd); }
}

public partial class UIButton : UIControl
{
    // Per-state titles, colours, images, attributed titles; a state without one falls back to Normal.
    readonly Dictionary<(string, UIControlState), object> states = new Dictionary<(string, UIControlState), object>();

    public UIButton() : this(CGRect.Empty) { }
    public UIButton(UIButtonType type) : this(CGRect.Empty) { ButtonType = type; }

    public UIButton(CGRect frame) : base(frame)
    {
        TitleLabel = new UILabel { Font = UIFont.SystemFontOfSize(UIFont.ButtonFontSize) };
        ImageView = new UIImageView();
        StateChanged();
    }

    public static UIButton FromType(UIButtonType type) => new UIButton(type);

    public UIButtonType ButtonType { get; }
    public UILabel TitleLabel { get; }
    public UIImageView ImageView { get; }
    public UIEdgeInsets ContentEdgeInsets { get; set; }
    public UIEdgeInsets ImageEdgeInsets { get; set; }
    public CGSize TitleShadowOffset { get; set; }
    public UIFont Font { get => TitleLabel.Font; set => TitleLabel.Font = value; }
    public UILineBreakMode LineBreakMode { get => TitleLabel.LineBreakMode; set => TitleLabel.LineBreakMode = value; }

    T Get<T>(string key, UIControlState state) where T : class =>
        (states.TryGetValue((key, state), out var v) ? v : states.TryGetValue((key, UIControlState.Normal), out v) ? v : null) as T;

    void Set(string key, object value, UIControlState state)
    {
        if (value == null) states.Remove((key, state)); else states[(key, state)] = value;
        StateChanged();
    }

    public void SetTitle(string title, UIControlState forState) => Set("t", title, forState);
    public string Title(UIControlState state) => Get<string>("t", state);
    public void SetTitleColor(UIColor color, UIControlState forState) => Set("c", color, forState);
    public UIColor TitleColor(UIControlState state) => Get<UIColor>("c", state) ?? (ButtonType == UIButtonType.Custom ? UIColor.White : TintColor);
    /// <summary>
    /// The shadow colour is only stored here and never applied to TitleLabel, while UIKit gives the
    /// title that shadow colour in that state.
    /// </summary>
    public void SetTitleShadowColor(UIColor color, UIControlState forState) => Set("s", color, forState);
    public void SetImage(UIImage image, UIControlState forState) => Set("i", image, forState);
    public UIImage ImageForState(UIControlState state) => Get<UIImage>("i", state);
    public void SetBackgroundImage(UIImage image, UIControlState forState) => Set("b", image, forState);
    public UIImage BackgroundImageForState(UIControlState state) => Get<UIImage>("b", state);
    public void SetAttributedTitle(NSAttributedString title, UIControlState state) => Set("a", title, state);
    public NSAttributedString GetAttributedTitle(UIControlState state) => Get<NSAttributedString>("a", state);

    public string CurrentTitle => Title(State);
    public UIColor CurrentTitleColor => TitleColor(State);
    public UIImage CurrentImage => ImageForState(State);

    // The title label and image view show what the current state has.
    internal override void StateChanged()
    {
        if (TitleLabel == null) return;
        var attributed = GetAttributedTitle(State);
        if (attributed != null) TitleLabel.AttributedText = attributed;
        else TitleLabel.Text = CurrentTitle;
        TitleLabel.TextColor = CurrentTitleColor;
        ImageView.Image = CurrentImage;
    }

    public override CGSize SizeThatFits(CGSize size)
    {
        var t = TitleLabel.SizeThatFits(CGSize.Empty);
        var i = CurrentImage?.Size ?? CGSize.Empty;
        var c = ContentEdgeInsets;
        return new CGSize(t.Width + i.Width + c.Left + c.Right, (nfloat)Math.Max((double)t.Height, (double)i.Height) + c.Top + c.Bottom);
    }

    public override CGSize IntrinsicContentSize => SizeThatFits(CGSize.Empty);
    internal override string ScreenText => CurrentTitle;
}

public partial class UISwitch : UIControl
{
    public UISwitch() : base(new CGRect(0, 0, 51, 31)) { }
    public UISwitch(CGRect frame) : base(new CGRect(frame.Location, new CGSize(51, 31))) { }
    public bool On { get; set; }
    public void SetState(bool newState, bool animated) => On = newState;
    public UIColor OnTintColor { get; set; }
    public override CGSize SizeThatFits(CGSize size) => new CGSize(51, 31);
    internal override string ScreenText => On ? "on" : "off";
}

// One segment of a UISegmentedControl (a private UIKit class, found by name).
class UISegment : UIView
{
    public string Title;
    public bool On;
    internal override string ScreenText => On ? "[" + Title + "]" : Title;
}

public partial class UISegmentedControl : UIControl
{
    readonly List<UISegment> segments = new List<UISegment>();
    readonly Dictionary<UIControlState, UITextAttributes> attributes = new Dictionary<UIControlState, UITextAttributes>();
    nint selected = -1;

    public UISegmentedControl() { }
    public nint NumberOfSegments => segments.Count;
    public bool ApportionsSegmentWidthsByContent { get; set; }
    public nint SelectedSegment { get => selected; set { selected = value; StateChanged(); } }

    public void InsertSegment(string title, nint pos, bool animated)
    {
        var s = new UISegment { Title = title };
        segments.Insert((int)Math.Min(pos, segments.Count), s);
        AddSubview(s);
        if (selected >= pos) selected++;
    }

    public void RemoveAllSegments()
    {
        foreach (var s in segments) s.RemoveFromSuperview();
        segments.Clear();
        selected = -1;
    }

    /// <summary>
    /// The attributes are only stored in this stub; Widths measures every title in a fixed 13-point
    /// system font whatever is set here, while UIKit draws and sizes titles with them.
    /// </summary>
    public void SetTitleTextAttributes(UITextAttributes attributes, UIControlState state) => this.attributes[state] = attributes;

    nfloat[] Widths(nfloat total)
    {
        if (ApportionsSegmentWidthsByContent || total <= 0)
            return segments.Select(s => NSString.Measure(s.Title, UIFont.SystemFontOfSize(13), 100000).Width + 24).ToArray();
        return segments.Select(s => total / segments.Count).ToArray();
    }

    public override CGSize SizeThatFits(CGSize size) => new CGSize(Widths(0).Sum(w => (double)w), 28);

    public override void LayoutSubviews()
    {
        var widths = Widths(Bounds.Width);
        nfloat x = 0, scale = 1, sum = (nfloat)widths.Sum(w => (double)w);
        if (ApportionsSegmentWidthsByContent && sum > 0) scale = Bounds.Width / sum;
        for (int i = 0; i < segments.Count; i++)
        {
            segments[i].Frame = new CGRect(x, 0, widths[i] * scale, Bounds.Height);
            x += widths[i] * scale;
        }
    }

    internal override void StateChanged()
    {
        for (int i = 0; i < segments.Count; i++)
            segments[i].On = i == selected;
    }
}

public partial class UITextAttributes
{
    public UIColor TextColor { get; set; }
    public UIFont Font { get; set; }
}

public partial class UIImageView : UIView
{
    public UIImageView() { }
    public UIImageView(CGRect frame) : base(frame) { }
    public UIImageView(UIImage image) : base(new CGRect(CGPoint.Empty, image?.Size ?? CGSize.Empty)) { Image = image; }
    public UIImage Image { get; set; }
    public UIImage HighlightedImage { get; set; }
    /// <summary>
    /// Setting Highlighted changes nothing shown in this stub; UIKit shows HighlightedImage while
    /// it is true.
    /// </summary>
    public bool Highlighted { get; set; }
    public override CGSize SizeThatFits(CGSize size) => Image?.Size ?? Frame.Size;
    public override CGSize IntrinsicContentSize => Image?.Size ?? new CGSize(-1, -1);
}

public partial class UIActivityIndicatorView : UIView
{
    public UIActivityIndicatorView() : this(UIActivityIndicatorViewStyle.White) { }

    public UIActivityIndicatorView(UIActivityIndicatorViewStyle style)
        : base(style == UIActivityIndicatorViewStyle.WhiteLarge ? new CGRect(0, 0, 37, 37) : new CGRect(0, 0, 20, 20))
    {
        Hidden = true;
    }

    public UIColor Color { get; set; }
    public bool HidesWhenStopped { get; set; } = true;
    public bool IsAnimating { get; private set; }
    public void StartAnimating() { IsAnimating = true; Hidden = false; }
    public void StopAnimating() { IsAnimating = false; if (HidesWhenStopped) Hidden = true; }
}

public partial class UIProgressView : UIView
{
    public UIProgressView() : base(new CGRect(0, 0, 0, 2)) { }
    public UIProgressView(CGRect frame) : base(frame) { }
    public UIProgressView(UIProgressViewStyle style) : this() { Style = style; }
    public UIProgressViewStyle Style { get; set; }
    /// <summary>
    /// Progress keeps any value in this stub, where UIKit pins it to the range 0 to 1; so
    /// SetProgress(1.5f, false) shows "progress 1.5" here.
    /// </summary>
    public float Progress { get; set; }
    public void SetProgress(float progress, bool animated) => Progress = progress;
    internal override string ScreenText => "progress " + Progress.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public partial class UIScrollView : UIView
{
    CGPoint offset;
    public UIScrollView() { }
    public UIScrollView(CGRect frame) : base(frame) { }
    public CGSize ContentSize { get; set; }
    public bool ScrollEnabled { get; set; } = true;
    public event EventHandler Scrolled;

    public CGPoint ContentOffset
    {
        get => offset;
        set { offset = value; Scrolled?.Invoke(this, EventArgs.Empty); }
    }

    public void SetContentOffset(CGPoint contentOffset, bool animated) => ContentOffset = contentOffset;
}

public partial class UIDatePicker : UIControl
{
    public UIDatePicker() : base(new CGRect(0, 0, 320, 216)) { }
    public NSDate Date { get; set; } = NSDate.Now;
    public UIDatePickerMode Mode { get; set; } = UIDatePickerMode.DateAndTime;
}

public partial class UIPickerView : UIView
{
    readonly Dictionary<nint, nint> rows = new Dictionary<nint, nint>();
    public UIPickerView() : base(new CGRect(0, 0, 320, 216)) { }
    public UIPickerView(CGRect frame) : base(frame) { }
    public UIPickerViewModel Model { get; set; }
    /// <summary>
    /// Select only records the row for its component; this stub never calls Model, whereas UIKit
    /// asks it for components, rows and titles.
    /// </summary>
    public void Select(nint row, nint component, bool animated) => rows[component] = row;
    public nint SelectedRowInComponent(nint component) => rows.TryGetValue(component, out var r) ? r : 0;
}

public partial class UIPickerViewModel : NSObject
{
    public virtual nint GetComponentCount(UIPickerView pickerView) => 1;
    public virtual nint GetRowsInComponent(UIPickerView pickerView, nint component) => 0;
    public virtual string GetTitle(UIPickerView pickerView, nint row, nint component) => null;
    public virtual nfloat GetRowHeight(UIPickerView pickerView, nint component) => 44;
    public virtual void Selected(UIPickerView pickerView, nint row, nint component) { }
}

[Flags] public enum UIControlState : ulong { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4, Focused = 8 }

[Flags]
public enum UIControlEvent : ulong
{
    TouchDown = 1, TouchDownRepeat = 2, TouchDragInside = 4, TouchDragOutside = 8, TouchDragEnter = 16, TouchDragExit = 32,
    TouchUpInside = 64, TouchUpOutside = 128, TouchCancel = 256, ValueChanged = 4096, PrimaryActionTriggered = 8192,
    EditingDidBegin = 65536, EditingChanged = 131072, EditingDidEnd = 262144, EditingDidEndOnExit = 524288,
    AllTouchEvents = 4095, AllEditingEvents = 983040, AllEvents = 4294967295
}

public enum UIControlContentHorizontalAlignment : long { Center, Left, Right, Fill, Leading, Trailing }
public enum UIControlContentVerticalAlignment : long { Center, Top, Bottom, Fill }
public enum UIButtonType : long { Custom, System, DetailDisclosure, InfoLight, InfoDark, ContactAdd, RoundedRect = System }
public enum UIActivityIndicatorViewStyle : long { WhiteLarge, White, Gray }
public enum UIProgressViewStyle : long { Default, Bar }
public enum UIDatePickerMode : long { Time, Date, DateAndTime, CountDownTimer }
