// Stand-in for UIKit.UIDocumentPickerViewController and its event args (Xamarin.iOS).
using System;
using Foundation;

namespace UIKit
{
    public enum UIDocumentPickerMode { Import, Open, ExportToService, MoveToService }

    public partial class UIDocumentPickedEventArgs : EventArgs
    {
        public UIDocumentPickedEventArgs(NSUrl url) { Url = url; }
        public NSUrl Url { get; set; }
    }

    public partial class UIDocumentPickedAtUrlsEventArgs : EventArgs
    {
        public UIDocumentPickedAtUrlsEventArgs(NSUrl[] urls) { Urls = urls; }
        public NSUrl[] Urls { get; set; }
    }

    public partial class UIDocumentPickerViewController : UIViewController
    {
        public UIDocumentPickerViewController(string[] allowedUTIs, UIDocumentPickerMode mode)
        {
        }

        public event EventHandler<UIDocumentPickedEventArgs> DidPickDocument;
        public event EventHandler<UIDocumentPickedAtUrlsEventArgs> DidPickDocumentAtUrls;

        // Stand-in input: the person picks a file. The picker dismisses itself; iOS 11+ tells the
        // delegate through documentPicker:didPickDocumentsAtURLs: when it answers it, else the single-URL one.
        public void PickDocument(NSUrl url)
        {
            PresentingViewController?.DismissViewController(true, null);
            if (DidPickDocumentAtUrls != null)
                DidPickDocumentAtUrls(this, new UIDocumentPickedAtUrlsEventArgs(new[] { url }));
            else
                DidPickDocument?.Invoke(this, new UIDocumentPickedEventArgs(url));
        }
    }
}
