// Stand-in for QuickLook (Xamarin.iOS): QLPreviewController asks its data source for the items it previews.
using System;
using Foundation;
using UIKit;

namespace QuickLook
{
    public interface IQLPreviewItem
    {
        NSUrl ItemUrl { get; }
        string ItemTitle { get; }
    }

    public abstract partial class QLPreviewItem : NSObject, IQLPreviewItem
    {
        public abstract NSUrl ItemUrl { get; }
        public virtual string ItemTitle => null;
    }

    public abstract partial class QLPreviewControllerDataSource : NSObject
    {
        public abstract nint PreviewItemCount(QLPreviewController controller);
        public abstract IQLPreviewItem GetPreviewItem(QLPreviewController controller, nint index);
    }

    public partial class QLPreviewController : UIViewController
    {
        public QLPreviewControllerDataSource DataSource { get; set; }
        public nint CurrentPreviewItemIndex { get; set; }

        public IQLPreviewItem CurrentPreviewItem =>
            DataSource != null && CurrentPreviewItemIndex < DataSource.PreviewItemCount(this)
                ? DataSource.GetPreviewItem(this, CurrentPreviewItemIndex) : null;
    }
}
