// Stand-in for MessageUI (Xamarin.iOS): the mail composer.
using System;
using Foundation;
using UIKit;

namespace MessageUI
{
    public enum MFMailComposeResult { Cancelled, Saved, Sent, Failed }

    public partial class MFComposeResultEventArgs : EventArgs
    {
        public MFComposeResultEventArgs(MFMailComposeViewController controller, MFMailComposeResult result, NSError error)
        {
            Controller = controller;
            Result = result;
            Error = error;
        }

        public MFMailComposeViewController Controller { get; set; }
        public MFMailComposeResult Result { get; set; }
        public NSError Error { get; set; }
    }

    public partial class MFMailComposeViewController : UINavigationController
    {
        // Stand-in setting: a device with a mail account set up; a test may set false.
        public static bool CanSendMail { get; set; } = true;

        public string[] ToRecipients { get; private set; } // stand-in: readable recipients

        public void SetToRecipients(string[] recipients) => ToRecipients = recipients;

        public event EventHandler<MFComposeResultEventArgs> Finished;

        // Stand-in input: the person sends, saves or cancels; the app dismisses the composer.
        public void Finish(MFMailComposeResult result) =>
            Finished?.Invoke(this, new MFComposeResultEventArgs(this, result, null));
    }
}
