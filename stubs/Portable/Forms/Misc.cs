// Stand-in for Xamarin.Forms Device, DependencyService, ImageSource kinds, ListView/Cell/ViewCell/DataTemplate (Xamarin.Forms 2.x).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms;

public static partial class Device
{
    public const string iOS = "iOS";

    public static IPlatformServices PlatformServices { get; set; }
    public static TargetIdiom Idiom { get; set; }
    public static TargetPlatform OS { get; set; }
    public static string RuntimePlatform { get; set; }

    public static void BeginInvokeOnMainThread(Action action) => PlatformServices.BeginInvokeOnMainThread(action);
    public static void OpenUri(Uri uri) => PlatformServices.OpenUriAction(uri);
    public static double GetNamedSize(NamedSize size, Type targetElementType) => PlatformServices.GetNamedSize(size, targetElementType, false);
}

// Registered implementations, found by the interface asked for; one global instance each.
public static partial class DependencyService
{
    static readonly List<Type> types = new List<Type>();
    static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

    public static void Register<T>() where T : class => types.Add(typeof(T));

    public static T Get<T>() where T : class
    {
        // Only types passed to Register are found here; Xamarin.Forms also finds implementations
        // named by the Dependency assembly attribute.
        Type impl = types.FindLast(typeof(T).IsAssignableFrom);
        object instance;
        if (impl != null && !instances.TryGetValue(impl, out instance)) instances[impl] = Activator.CreateInstance(impl);
        return impl == null ? null : (T)instances[impl];
    }
}

public abstract partial class ImageSource : Element
{
    public static ImageSource FromFile(string file) => new FileImageSource { File = file };
}

public sealed partial class FileImageSource : ImageSource
{
    public string File { get; set; }
}

public sealed partial class UriImageSource : ImageSource
{
    public Uri Uri { get; set; }
}

public partial class StreamImageSource : ImageSource
{
    public virtual Func<CancellationToken, Task<Stream>> Stream { get; set; }
}

public partial class DataTemplate
{
    readonly Func<object> load;
    public DataTemplate(Func<object> loadTemplate) => load = loadTemplate;
    public object CreateContent() => load();
}

public abstract partial class Cell : Element
{
}

public partial class ViewCell : Cell
{
    View view;

    public View View
    {
        get => view;
        set
        {
            if (view != null) OnChildRemoved(view);
            view = value;
            if (view != null) OnChildAdded(view);
        }
    }
}

public partial class ListView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Of<ListView, IEnumerable>("ItemsSource"),
        ItemTemplateProperty = BindableProperty.Of<ListView, DataTemplate>("ItemTemplate"),
        RowHeightProperty = BindableProperty.Of<ListView, int>("RowHeight", -1);

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }

    // Stand-in for the templated-items proxy: the cell shown for an item (a label of its text without a template).
    public Cell CreateCell(object item)
    {
        Cell cell = ItemTemplate?.CreateContent() as Cell ?? new ViewCell { View = new Label { Text = item?.ToString() } };
        cell.Parent = this;
        cell.BindingContext = item;
        return cell;
    }
}
