using UIKit;

namespace BraraTor.iOS
{
    /// <summary>
    /// UIApplication.Main runs the app's event loop and does not return while the app runs.
    /// </summary>
    public class Application
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main(args, null, "AppDelegate");
        }
    }
}
