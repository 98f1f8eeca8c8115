// Stand-in for UIKit.UIAlertView and UIAlertController (Xamarin.iOS). Shown alert views are kept in a
// stand-in list; one stand-in input member each taps a button or an action as the user would.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit;

public interface IUIAlertViewDelegate { }

public partial class UIButtonEventArgs : EventArgs
{
    public UIButtonEventArgs(nint buttonIndex) { ButtonIndex = buttonIndex; }
    public nint ButtonIndex { get; set; }
}

public partial class UIAlertView : UIView
{
    // Stand-in: the alert views on screen.
    public static List<UIAlertView> ShownAlerts { get; } = new List<UIAlertView>();

    readonly List<string> buttons = new List<string>();
    readonly List<UITextField> fields = new List<UITextField>();
    UIAlertViewStyle style;

    public UIAlertView() { }

    /// <summary>
    /// The del argument is ignored in this stub, so taps reach the caller only through Clicked and
    /// Dismissed; UIKit's constructor makes it the alert view's delegate.
    /// </summary>
    public UIAlertView(string title, string message, IUIAlertViewDelegate del, string cancelButtonTitle, params string[] otherButtons)
    {
        Title = title;
        Message = message;
        if (cancelButtonTitle != null) CancelButtonIndex = AddButton(cancelButtonTitle);
        foreach (var b in otherButtons ?? new string[0]) if (b != null) AddButton(b);
    }

    public string Title { get; set; }
    public string Message { get; set; }
    public nint CancelButtonIndex { get; set; } = -1;
    public string[] ButtonTitles => buttons.ToArray();
    public bool Visible { get; private set; }
    public event EventHandler<UIButtonEventArgs> Clicked, Dismissed;

    public UIAlertViewStyle AlertViewStyle
    {
        get => style;
        set
        {
            style = value;
            fields.Clear();
            if (value != UIAlertViewStyle.Default) fields.Add(new UITextField { SecureTextEntry = value == UIAlertViewStyle.SecureTextInput });
            if (value == UIAlertViewStyle.LoginAndPasswordInput) fields.Add(new UITextField { SecureTextEntry = true });
        }
    }

    public nint AddButton(string title) { buttons.Add(title); return buttons.Count - 1; }
    public UITextField GetTextField(nint textFieldIndex) => fields[(int)textFieldIndex];

    public void Show()
    {
        if (Visible) return;
        Visible = true;
        ShownAlerts.Add(this);
    }

    public void DismissWithClickedButtonIndex(nint index, bool animated)
    {
        if (!Visible) return;
        Visible = false;
        ShownAlerts.Remove(this);
        Dismissed?.Invoke(this, new UIButtonEventArgs(index));
    }

    // Stand-in input: the user taps the button at this index; the alert then goes away.
    public void TapButton(nint index)
    {
        if (!Visible) return;
        Clicked?.Invoke(this, new UIButtonEventArgs(index));
        DismissWithClickedButtonIndex(index, true);
    }
}

public partial class UIAlertAction : NSObject
{
    internal Action<UIAlertAction> Handler;
    public static UIAlertAction Create(string title, UIAlertActionStyle style, Action<UIAlertAction> handler) =>
        new UIAlertAction { Title = title, Style = style, Handler = handler };
    public string Title { get; private set; }
    public UIAlertActionStyle Style { get; private set; }
    public bool Enabled { get; set; } = true;
}

public partial class UIAlertController : UIViewController
{
    readonly List<UIAlertAction> actions = new List<UIAlertAction>();
    readonly List<UITextField> fields = new List<UITextField>();

    public static UIAlertController Create(string title, string message, UIAlertControllerStyle preferredStyle) =>
        new UIAlertController { Title = title, Message = message, PreferredStyle = preferredStyle };

    public string Message { get; set; }
    public UIAlertControllerStyle PreferredStyle { get; private set; }
    public UIAlertAction[] Actions => actions.ToArray();
    public UITextField[] TextFields => fields.ToArray();
    public void AddAction(UIAlertAction action) => actions.Add(action);

    /// <summary>
    /// This stub adds a field whatever the preferred style; UIKit raises an exception when a text
    /// field is added to a controller whose style is ActionSheet.
    /// </summary>
    public void AddTextField(Action<UITextField> configurationHandler)
    {
        var field = new UITextField();
        fields.Add(field);
        configurationHandler?.Invoke(field);
    }

    // The alert's view: title, message, text fields and one button per action.
    public override void LoadView()
    {
        base.LoadView();
        // UIKit builds and lays out the alert's view itself, but here each row gets a fixed frame
        // 295 by 30 at x 40, the first at y 200 and each next 34 lower, so the title sits at 200
        // and the message at 234.
        nfloat y = 200;
        UIView Row(UIView v) { v.Frame = new CGRect(40, y, 295, 30); y += 34; View.AddSubview(v); return v; }
        Row(new UILabel { Text = Title });
        Row(new UILabel { Text = Message, Lines = 0 });
        foreach (var f in fields) Row(f);
        foreach (var a in actions)
        {
            var b = new UIButton(UIButtonType.System);
            b.SetTitle(a.Title, UIControlState.Normal);
            b.TouchUpInside += (s, e) => TapAction(a.Title);
            Row(b);
        }
    }

    // Stand-in input: the user taps the action with this title; the alert is dismissed, then its handler runs.
    public void TapAction(string title)
    {
        var action = actions.First(a => a.Title == title);
        if (!action.Enabled) return;
        DismissViewController(true, null);
        action.Handler?.Invoke(action);
    }
}

public enum UIAlertViewStyle : long { Default, SecureTextInput, PlainTextInput, LoginAndPasswordInput }
public enum UIAlertActionStyle : long { Default, Cancel, Destructive }
public enum UIAlertControllerStyle : long { ActionSheet, Alert }
