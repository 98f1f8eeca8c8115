// Stand-in for Xamarin.Forms Page, ContentPage, NavigationPage, INavigation and Application (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
    Task PushAsync(Page page);
    Task PushAsync(Page page, bool animated);
    Task<Page> PopAsync();
    Task<Page> PopAsync(bool animated);
    Task PopToRootAsync();
    Task PopToRootAsync(bool animated);
}

public interface INavigationPageController
{
    event EventHandler<NavigationRequestedEventArgs> PushRequested;
    event EventHandler<NavigationRequestedEventArgs> PopRequested;
    event EventHandler<NavigationRequestedEventArgs> PopToRootRequested;
    IEnumerable<Page> Pages { get; }
    int StackDepth { get; }
    Task<Page> PopAsyncInner(bool animated, bool fast = false);
}

public partial class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Of<Page, string>("Title");

    protected readonly List<Element> InternalChildren = new List<Element>();

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public override IReadOnlyList<Element> LogicalChildren => InternalChildren.AsReadOnly();

    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    /// <summary>
    /// Calls OnAppearing on every call; Xamarin.Forms skips a page that has already appeared and
    /// not yet disappeared.
    /// </summary>
    public void SendAppearing() => OnAppearing();
    public void SendDisappearing() => OnDisappearing();

    internal void AddChild(Element child, bool add)
    {
        if (add) { InternalChildren.Add(child); OnChildAdded(child); }
        else { InternalChildren.Remove(child); OnChildRemoved(child); }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        foreach (View child in InternalChildren.OfType<View>()) child.Layout(new Rectangle(0, 0, width, height));
    }
}

public partial class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Of<ContentPage, View>("Content", null, (b, o, n) =>
    {
        if (o != null) ((Page)b).AddChild((View)o, false);
        if (n != null) ((Page)b).AddChild((View)n, true);
    });

    public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

// The page stack. The renderer follows it through the *Requested events, setting args.Task to its native push/pop.
public partial class NavigationPage : Page, INavigation, INavigationPageController
{
    public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Of<NavigationPage, Color>("BarBackgroundColor", Color.Default),
        BarTextColorProperty = BindableProperty.Of<NavigationPage, Color>("BarTextColor", Color.Default);

    public NavigationPage() => Navigation = this;
    public NavigationPage(Page root) : this() => AddChild(root, true);

    public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
    public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
    public Page CurrentPage => (Page)InternalChildren.LastOrDefault();
    public IReadOnlyList<Page> Pages => InternalChildren.Cast<Page>().ToList();
    IEnumerable<Page> INavigationPageController.Pages => Pages;
    IReadOnlyList<Page> INavigation.NavigationStack => Pages;
    public int StackDepth => InternalChildren.Count;

    public event EventHandler<NavigationRequestedEventArgs> PushRequested;
    public event EventHandler<NavigationRequestedEventArgs> PopRequested;
    public event EventHandler<NavigationRequestedEventArgs> PopToRootRequested;

    async Task<bool> Request(EventHandler<NavigationRequestedEventArgs> handler, Page page, bool animated)
    {
        var args = new NavigationRequestedEventArgs(page, animated);
        handler?.Invoke(this, args);
        return args.Task == null || await args.Task;
    }

    public Task PushAsync(Page page) => PushAsync(page, true);

    public Task PushAsync(Page page, bool animated)
    {
        // A page already on the stack is added a second time here; Xamarin.Forms leaves the stack
        // unchanged for it.
        AddChild(page, true);
        return Request(PushRequested, page, animated);
    }

    public Task<Page> PopAsync() => PopAsync(true);
    public Task<Page> PopAsync(bool animated) => PopAsyncInner(animated);

    // fast: the native stack already popped (back button); the top page only leaves the stack.
    public async Task<Page> PopAsyncInner(bool animated, bool fast = false)
    {
        Page page = CurrentPage;
        // With fast set, no PopRequested is raised here, while Xamarin.Forms still raises it and
        // ignores its task; when the task gives false this returns null where Xamarin.Forms
        // returns the current page.
        if (StackDepth <= 1 || !fast && !await Request(PopRequested, page, animated)) return null;
        AddChild(page, false);
        return page;
    }

    public Task PopToRootAsync() => PopToRootAsync(true);

    public async Task PopToRootAsync(bool animated)
    {
        // The stack keeps its pages when the renderer's task gives false; Xamarin.Forms removes
        // them whatever the task gives.
        if (StackDepth <= 1 || !await Request(PopToRootRequested, (Page)InternalChildren[0], animated)) return;
        while (StackDepth > 1) AddChild(CurrentPage, false);
    }
}

public partial class Application : Element
{
    Page mainPage;

    public Application() => Current = this;

    public static Application Current { get; set; }

    public Page MainPage
    {
        get => mainPage;
        set
        {
            mainPage = value;
            if (value != null) value.Parent = this;
        }
    }
}
