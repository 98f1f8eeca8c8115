// Stand-in for Toasts.Forms.Plugin.Abstractions (IToastNotificator, ToastNotificationType) (Toasts.Forms.Plugin 2.x).
using System;
using System.Threading.Tasks;

namespace Toasts.Forms.Plugin.Abstractions
{
    public enum ToastNotificationType { Info, Success, Error, Warning }

    public partial interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
