// Stand-in for Xamarin.Forms.Forms (Xamarin.Forms.Platform.iOS): Init sets the platform services and registers the exported renderers and effects.
using System;
using System.Threading;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.iOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Page), typeof(PageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(NavigationRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(ButtonRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Label), typeof(LabelRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Image), typeof(ImageRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(ListViewRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Editor), typeof(EditorRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(TimePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Switch), typeof(SwitchRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(ViewCellRenderer))]

namespace Xamarin.Forms
{
    public static partial class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            Device.PlatformServices = new IOSPlatformServices();
            Device.OS = TargetPlatform.iOS;
            Device.RuntimePlatform = Device.iOS;
            Device.Idiom = UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad ? TargetIdiom.Tablet : TargetIdiom.Phone;
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportEffectAttribute) });
            IsInitialized = true;
        }

        sealed class IOSPlatformServices : IPlatformServices
        {
            readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

            /// <summary>
            /// The main thread here is the thread that built these services, which is the one that
            /// ran Init, while Xamarin.Forms asks NSThread.IsMain instead.
            /// </summary>
            public bool IsInvokeRequired { get { return Thread.CurrentThread.ManagedThreadId != mainThread; } }

            public void BeginInvokeOnMainThread(Action action) { MainQueue.Post(action); }

            public void OpenUriAction(Uri uri) { UIApplication.SharedApplication.OpenUrl(new NSUrl(uri.AbsoluteUri)); }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 12;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    case NamedSize.Medium: return 17;
                    default: return typeof(Button).IsAssignableFrom(targetElementType) ? 15 : 17;
                }
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                IVisualElementRenderer renderer = Platform.iOS.Platform.GetRenderer(view);
                return renderer == null ? new SizeRequest(Size.Zero) : renderer.GetDesiredSize(widthConstraint, heightConstraint);
            }
        }
    }

    public static partial class PageExtensions
    {
        public static UIViewController CreateViewController(this Page view)
        {
            // This stub makes no check that Forms.Init ran and returns the page's own controller,
            // while Xamarin.Forms throws InvalidOperationException before Init and wraps the page
            // in a platform root controller.
            return (Platform.iOS.Platform.GetRenderer(view) ?? Platform.iOS.Platform.CreateRenderer(view)).ViewController;
        }
    }
}
