/*
 * Starts the iOS app: it initialises Xamarin.Forms and builds a SimpleContainer holding one iOS
 * implementation for each shared service interface. It then installs that container's resolver,
 * registers the toast implementation with DependencyService, adds the iOS log writer and fetches
 * the AppController singleton. Last, it creates the shared App and shows its main page in a new
 * key window. The registrations come before App is created, so code run from then on can resolve
 * the services. Returning true tells iOS that launching succeeded.
 */
using BraraTor.BL;
using BraraTor.Data;
using BraraTor.iOS.BL;
using BraraTor.iOS.Data;
using BraraTor.iOS.Logging;
using BraraTor.iOS.Platform;
using BraraTor.iOS.Telephony;
using BraraTor.iOS.UI;
using BraraTor.Logging;
using BraraTor.Platform;
using BraraTor.Telephony;
using BraraTor.UI;
using Foundation;
using Toasts.Forms.Plugin.iOS;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using XLabs.Ioc;

namespace BraraTor.iOS
{
    // The UIApplicationDelegate for the application. This class is responsible for launching the
    // User Interface of the application, as well as listening (and optionally responding) to
    // application events from iOS.
    [Register("AppDelegate")]
    public partial class AppDelegate : UIApplicationDelegate
    {
        public AppController appController;

        public override UIWindow Window { get; set; }

        public override bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            // Forms.Init has to run before any Xamarin.Forms type is used, including the
            // DependencyService call and the App built below.
            Forms.Init();

            var container = new SimpleContainer();
            container.Register<IFileSystem>(new FileSystem_iOS());
            container.Register<ISQLite>(new SQLite_iOS());
            container.Register<IDialogs>(new Dialogs_IOS());
            container.Register<IImageLibrary>(new ImageLibrary());
            container.Register<INotification>(new Notification_iOS());
            container.Register<IDocumentViewer>(new DocumentViewer_iOS());
            container.Register<ISaveGallery>(new SaveGallery_iOS());
            container.Register<IMiraclePhoneManager>(new MiraclePhoneManager_IOS());
            // IAppManager is the iOSAppManager singleton rather than a new instance, so every
            // resolve gets the same object.
            container.Register<IAppManager>(iOSAppManager.GetInstance());
            // Replaces any earlier resolver, so Resolver.Resolve calls, such as AppController's
            // database access through ISQLite, are served by this container.
            Resolver.ResetResolver(container.GetResolver());
            DependencyService.Register<ToastNotificatorImplementation>();

            Logger.AddLogWriter(new iOSLogWriter());
            // The controller is fetched before App is built and is kept on the delegate.
            appController = AppController.GetInstance();

            var application = new App();
            Window = new UIWindow(UIScreen.MainScreen.Bounds);
            // CreateViewController wraps the Forms page in a UIKit view controller so that it can
            // be the window's root.
            Window.RootViewController = application.MainPage.CreateViewController();
            Window.MakeKeyAndVisible();

            return true;
        }
    }
}
