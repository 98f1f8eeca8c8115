using System;
using BraraTor.Data;
using BraraTor.Logging;
using UIKit;
using Foundation;
using Xamarin.Forms;

namespace BraraTor.iOS.Platform
{
	public class Notification_iOS : INotification
	{

		const string TAG = "Notification_iOS";
		Logger log = Logger.GetInstance(TAG);

		public Notification_iOS()
		{
		}

		/// <summary>
		/// Inicializa la notificación incorporando metadata que viaja con ella a la bandeja de notificaciones
		/// El propósito de estos datos pasados es permitir identificar por código que notificación esta siendo
		/// atendida en iOS. Esos datos ayudaran a darle acciones específicas que representen lo esperado por el usuario
		/// </summary>
		/// <param name="ID"></param>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <param name="badgeNumber"></param>
		public bool RaiseNotification(string ID, string title, string message, string data, string dataType, int badgeNumber = 1)
		{

			bool res = true;
			try
			{
				// The body runs later on the main thread, so this try only covers queuing it, and
				// failures inside never make the result false.
				Device.BeginInvokeOnMainThread(() =>
				{
					UILocalNotification localNotification = new UILocalNotification();

					// set the fire date - five seconds from now
					localNotification.FireDate = NSDate.FromTimeIntervalSinceNow(5);


					// configure the alert stuff
					localNotification.AlertAction = title;
					localNotification.AlertBody = message;
					// Zero becomes 1, and other values, negatives included, pass through
					// unchanged.
					localNotification.ApplicationIconBadgeNumber = badgeNumber == 0 ? 1 : badgeNumber;
					localNotification.SoundName = UILocalNotification.DefaultSoundName;

					// Nulls become empty strings, so all three keys are always present in UserInfo
					// for identifying the notification.
					var dict = new NSDictionary("notificationID", ID ?? "", "data", data ?? "", "dataType", dataType ?? "");
					localNotification.UserInfo = dict;

					// schedule it
					UIApplication.SharedApplication.ScheduleLocalNotification(localNotification);
				});

			}
			catch (Exception)
			{
				res = false;
			}

			return res;
		}

	}
}
