// BraraTor shared core: the base pages and the navigation page's progress event.
using System;
using Xamarin.Forms;

namespace BraraTor.UI.Pages.Base
{
    public class MiracleNavigationPage : NavigationPage
    {
        public MiracleNavigationPage(Page root) : base(root)
        {
        }
    }

    public class MiracleContentPage : ContentPage
    {
        // Asked before the page is popped: false lets it go; true keeps it until the page calls pop.
        public virtual bool OnClosing(Action pop)
        {
            return false;
        }
    }
}

namespace BraraTor.UI.Pages.Models
{
    public class AppProgressUpdateEventArgs : EventArgs
    {
        public float progress;
    }
}
