// Stand-in for Toasts.Forms.Plugin.iOS.ToastNotificatorImplementation (Toasts.Forms.Plugin 2.x, iOS).
using System;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using Toasts.Forms.Plugin.Abstractions;
using UIKit;

namespace Toasts.Forms.Plugin.iOS
{
    public partial class ToastNotificatorImplementation : IToastNotificator
    {
        // Shows a bar with title and description at the top of the key window; a tap on it completes true,
        // its removal after the duration (posted to the main queue) completes false.
        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            var done = new TaskCompletionSource<bool>();
            var window = UIApplication.SharedApplication.KeyWindow;
            nfloat width = window.Bounds.Width;
            var toast = new UIControl { Frame = new CGRect(0, 0, width, 70), BackgroundColor = ColorOf(type) };
            toast.AddSubview(new UILabel { Frame = new CGRect(10, 20, width - 20, 20), Text = title, TextColor = UIColor.White });
            toast.AddSubview(new UILabel { Frame = new CGRect(10, 40, width - 20, 30), Text = description, TextColor = UIColor.White, Lines = 0 });
            Action<bool> hide = tapped =>
            {
                toast.RemoveFromSuperview();
                done.TrySetResult(tapped);
            };
            if (clickable) toast.TouchUpInside += (s, e) => hide(true);
            window.AddSubview(toast);
            Task.Delay(duration).ContinueWith(t => MainQueue.Post(() => hide(false)));
            return done.Task;
        }

        static UIColor ColorOf(ToastNotificationType type)
        {
            switch (type)
            {
                case ToastNotificationType.Error: return UIColor.Red;
                case ToastNotificationType.Success: return UIColor.Green;
                case ToastNotificationType.Warning: return UIColor.Orange;
                default: return UIColor.Blue;
            }
        }
    }
}
