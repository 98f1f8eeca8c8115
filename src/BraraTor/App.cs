// BraraTor shared core: the Xamarin.Forms application.
using BraraTor.Config;
using BraraTor.UI.Pages.Base;
using Xamarin.Forms;

namespace BraraTor
{
    public class App : Application
    {
        public App()
        {
            // The root is a navigation page whose first page is an empty content page titled with
            // the app name from AppShellConfig.
            MainPage = new MiracleNavigationPage(new MiracleContentPage { Title = AppShellConfig.Settings.Name });
        }
    }
}
