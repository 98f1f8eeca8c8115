// Stand-in for Xamarin.Forms.Internals: IPlatformServices, Registrar, NavigationRequestedEventArgs (Xamarin.Forms 2.x).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals;

public partial interface IPlatformServices
{
    bool IsInvokeRequired { get; }
    void BeginInvokeOnMainThread(Action action);
    void OpenUriAction(Uri uri);
    double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes);
    SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint);
}

public interface IRegisterable
{
}

public partial class Registrar<TRegistrable> where TRegistrable : class
{
    readonly Dictionary<Type, Type> handlers = new Dictionary<Type, Type>();

    public void Register(Type tview, Type trender) => handlers[tview] = trender;

    // The handler of the type or of its nearest registered base type.
    public Type GetHandlerType(Type viewType)
    {
        Type handler = null;
        for (Type t = viewType; t != null && !handlers.TryGetValue(t, out handler); t = t.BaseType) { }
        return handler;
    }
}

public static partial class Registrar
{
    public static Registrar<IRegisterable> Registered { get; } = new Registrar<IRegisterable>();
    public static Dictionary<string, Type> Effects { get; } = new Dictionary<string, Type>();

    // [assembly: ExportRenderer] of the loaded assemblies, and [assembly: ExportEffect] under the assembly's ResolutionGroupName.
    public static void RegisterAll(Type[] attrTypes)
    {
        // attrTypes is ignored here; Forms scans only for the attribute types passed in.
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (ExportRendererAttribute attr in assembly.GetCustomAttributes<ExportRendererAttribute>())
                Registered.Register(attr.HandlerType, attr.TargetType);
            // Without ResolutionGroupName the key here is ".Id"; Forms uses the assembly's full
            // name as the group instead.
            string group = assembly.GetCustomAttribute<ResolutionGroupNameAttribute>()?.ShortName;
            foreach (ExportEffectAttribute attr in assembly.GetCustomAttributes<ExportEffectAttribute>())
                Effects[group + "." + attr.Id] = attr.Type;
        }
    }
}

public partial class NavigationRequestedEventArgs : EventArgs
{
    public NavigationRequestedEventArgs(Page page, bool animated) { Page = page; Animated = animated; }
    public Page Page { get; }
    public bool Animated { get; }
    public Task<bool> Task { get; set; }
}
