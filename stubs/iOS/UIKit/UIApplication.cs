// Stand-in for UIKit.UIApplication, UIApplicationDelegate, UIWindow, UIScreen, UIDevice and UILocalNotification
// (Xamarin.iOS). UIApplication.Main is the host: it lays out an app container, launches the delegate,
// drains the main queue and prints the key window's view tree (the stand-in's screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CoreGraphics;
using Foundation;

namespace UIKit;

public partial class UIApplication : UIResponder
{
    static readonly string[] openable = { "http", "https", "tel", "sms", "mailto", "maps" };
    readonly List<UIWindow> windows = new List<UIWindow>();
    readonly List<UILocalNotification> notifications = new List<UILocalNotification>();

    public static UIApplication SharedApplication { get; private set; }
    public static string ContainerPath { get; private set; }

    public UIApplicationDelegate Delegate { get; set; }
    public UIWindow KeyWindow { get; private set; }
    public UIWindow[] Windows => windows.ToArray();
    public UIInterfaceOrientation StatusBarOrientation { get; set; } = UIInterfaceOrientation.Portrait;
    public bool NetworkActivityIndicatorVisible { get; set; }
    public nint ApplicationIconBadgeNumber { get; set; }

    // Stand-in: whether the device has apps for the URLs it can open (a test may turn it off), and what was opened.
    public bool CanOpenUrls { get; set; } = true;
    public List<string> OpenedUrls { get; } = new List<string>();

    /// <summary>
    /// Only the lowercased schemes in openable count here, and CanOpenUrls turns them all off at
    /// once; UIKit answers by whether an installed app handles the scheme. A null URL, one with no
    /// colon or one starting with a colon gives false.
    /// </summary>
    public bool CanOpenUrl(NSUrl url)
    {
        var s = url?.AbsoluteString;
        int colon = s?.IndexOf(':') ?? -1;
        return CanOpenUrls && colon > 0 && openable.Contains(s.Substring(0, colon).ToLowerInvariant());
    }

    public bool OpenUrl(NSUrl url)
    {
        if (!CanOpenUrl(url)) return false;
        OpenedUrls.Add(url.AbsoluteString);
        return true;
    }

    public UILocalNotification[] ScheduledLocalNotifications
    {
        get => notifications.ToArray();
        set { notifications.Clear(); notifications.AddRange(value ?? new UILocalNotification[0]); }
    }

    /// <summary>
    /// The notification is only listed in this stub and never fires; iOS delivers it at its
    /// FireDate.
    /// </summary>
    public void ScheduleLocalNotification(UILocalNotification notification) => notifications.Add(notification);

    internal void MakeKey(UIWindow window)
    {
        KeyWindow = window;
        if (!windows.Contains(window)) windows.Add(window);
    }

    // The host. Each call makes a fresh app container and delegate.
    public static void Main(string[] args, string principalClassName, string delegateClassName)
    {
        var root = Path.Combine(Path.GetTempPath(), "BraraTor-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        Directory.CreateDirectory(Path.Combine(root, "Documents"));
        Directory.CreateDirectory(Path.Combine(root, "Library"));
        Directory.CreateDirectory(Path.Combine(root, "tmp"));
        ContainerPath = root;
        Environment.SetEnvironmentVariable("HOME", root);
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        UIResponder.First = null;
        UIAlertView.ShownAlerts.Clear();
        SharedApplication = new UIApplication();
        var type = FindType(delegateClassName) ?? throw new InvalidOperationException("No application delegate class named " + delegateClassName);
        var appDelegate = (UIApplicationDelegate)Activator.CreateInstance(type);
        SharedApplication.Delegate = appDelegate;
        appDelegate.FinishedLaunching(SharedApplication, null);
        MainQueue.Drain();
        Console.Write(SharedApplication.DescribeScreen());
    }

    static Type FindType(string name)
    {
        bool Match(Type t) => typeof(UIApplicationDelegate).IsAssignableFrom(t) && (t.Name == name || t.FullName == name);
        Type Search() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).FirstOrDefault(Match);
        var found = Type.GetType(name) ?? Search();
        if (found != null) return found;
        foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            try { Assembly.LoadFrom(dll); } catch (Exception) { }
        return Search();
    }

    static IEnumerable<Type> Types(Assembly a)
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    // The stand-in's screen: the key window's view tree, then the alert views shown.
    public string DescribeScreen()
    {
        var sb = new StringBuilder();
        if (KeyWindow == null) sb.AppendLine("(no key window)");
        else Describe(sb, KeyWindow, 0);
        foreach (var a in UIAlertView.ShownAlerts)
            sb.AppendLine($"UIAlertView \"{a.Title}\" \"{a.Message}\" [{string.Join(", ", a.ButtonTitles)}]");
        return sb.ToString();
    }

    static void Describe(StringBuilder sb, UIView v, int depth)
    {
        string N(nfloat f) => ((double)f).ToString("0.##", CultureInfo.InvariantCulture);
        var f = v.Frame;
        sb.Append(' ', depth * 2).Append(v.GetType().Name).Append($" ({N(f.X)},{N(f.Y)},{N(f.Width)},{N(f.Height)})");
        if (v.Hidden) sb.Append(" hidden");
        if (v.ScreenText != null) sb.Append(" \"").Append(v.ScreenText).Append('"');
        sb.AppendLine();
        foreach (var s in v.Subviews) Describe(sb, s, depth + 1);
    }
}

public partial class UIApplicationDelegate : NSObject
{
    public virtual UIWindow Window { get; set; }
    public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;
}

public partial class UIWindow : UIView
{
    UIViewController root;

    public UIWindow() : base(UIScreen.MainScreen.Bounds) { }
    public UIWindow(CGRect frame) : base(frame) { }

    public UIViewController RootViewController
    {
        get => root;
        set
        {
            if (root != null && root.IsViewLoaded && root.View.Superview == this) root.View.RemoveFromSuperview();
            root = value;
            if (root == null) return;
            root.View.Frame = Bounds;
            root.View.AutoresizingMask = UIViewAutoresizing.FlexibleDimensions;
            InsertSubview(root.View, 0);
        }
    }

    public void MakeKeyWindow() => UIApplication.SharedApplication?.MakeKey(this);
    public void MakeKeyAndVisible() { Hidden = false; MakeKeyWindow(); }
}

public partial class UIScreen : NSObject
{
    public static UIScreen MainScreen { get; } = new UIScreen();
    /// <summary>
    /// The bounds and scale are fixed, settable values in this stub; UIKit reports those of the
    /// device's screen.
    /// </summary>
    public CGRect Bounds { get; set; } = new CGRect(0, 0, 375, 667);
    public nfloat Scale { get; set; } = 2;
}

public partial class UIDevice : NSObject
{
    public static UIDevice CurrentDevice { get; } = new UIDevice();
    /// <summary>
    /// A fixed, settable version string in this stub, where UIKit reports the running system's
    /// version; CheckSystemVersion compares against it, so with 10.0 a check for 9.3 gives true (10
    /// &gt; 9) and one for 10.1 gives false (0 &lt; 1).
    /// </summary>
    public string SystemVersion { get; set; } = "10.0";
    public string Model { get; set; } = "iPhone";
    public string Name { get; set; } = "iPhone";
    public UIUserInterfaceIdiom UserInterfaceIdiom { get; set; } = UIUserInterfaceIdiom.Phone;

    public bool CheckSystemVersion(int major, int minor)
    {
        var parts = SystemVersion.Split('.');
        int maj = int.Parse(parts[0]), min = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        return maj > major || (maj == major && min >= minor);
    }
}

public partial class UILocalNotification : NSObject
{
    public static readonly string DefaultSoundName = "UILocalNotificationDefaultSoundName";
    public NSDate FireDate { get; set; }
    public string AlertAction { get; set; }
    public string AlertBody { get; set; }
    public nint ApplicationIconBadgeNumber { get; set; }
    public string SoundName { get; set; }
    public NSDictionary UserInfo { get; set; }
}

public enum UIInterfaceOrientation : long { Unknown, Portrait, PortraitUpsideDown, LandscapeRight, LandscapeLeft }
public enum UIUserInterfaceIdiom : long { Unspecified = -1, Phone, Pad }
