/*
 * Hands phone, text, email, contact and map actions to iOS system apps and controllers. Calls and
 * texts open tel: and sms: URLs after a CanOpenUrl check. Email and contact entry are presented
 * modally from the key window's root view controller. Map navigation launches Maps with driving
 * directions. Every method returns an already completed task, so awaiting it does not wait for the
 * user. Results appear only as alerts or dismissals, and NavigateUrl gives no feedback when it
 * cannot open.
 */
using AddressBook;
using AddressBookUI;
using CoreLocation;
using Foundation;
using MapKit;
using BraraTor.iOS.UI.Support;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UIKit;
using Xamarin.Forms;

namespace BraraTor.iOS.Telephony
{
    class MiraclePhoneManager_IOS : BraraTor.Telephony.IMiraclePhoneManager
    {
        /// <summary>
        /// Only spaces and parentheses are removed; dashes and plus signs stay. For example, "(555)
        /// 123-4567" becomes "555123-4567".
        /// </summary>
        string FormatNumber(String num)
        {
            num = num.Replace(" ", "");
            num = num.Replace("(", "");
            num = num.Replace(")", "");

            return num;
        }

        public Task CallNumber(String number)
        {
            NSUrl nsurl = new NSUrl("tel:" + FormatNumber(number));
            if (UIApplication.SharedApplication.CanOpenUrl(nsurl))
                UIApplication.SharedApplication.OpenUrl(nsurl);
            else
                MiracleUtils.ShowAlert("Unable to call number", "It seems like this device can't make calls");

            return Task.CompletedTask;
        }

        public Task TextNumber(String number)
        {
            NSUrl nsurl = NSUrl.FromString("sms:" + FormatNumber(number));
            if (UIApplication.SharedApplication.CanOpenUrl(nsurl))
                UIApplication.SharedApplication.OpenUrl(nsurl);
            else
                MiracleUtils.ShowAlert("Unable to send text", "It seems like this device can't send text");

            return Task.CompletedTask;
        }

        public Task SendEmail(String email)
        {
            if (MessageUI.MFMailComposeViewController.CanSendMail)
            {
                MessageUI.MFMailComposeViewController controller = new MessageUI.MFMailComposeViewController();
                controller.SetToRecipients(new string[] { email });

                // The mail controller is dismissed only from this handler, marshalled to the main
                // thread, whatever the send result.
                controller.Finished += (object s, MessageUI.MFComposeResultEventArgs args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        args.Controller.DismissViewController(true, null);
                    });
                };

                UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(controller, true, null);
            }
            else
                MiracleUtils.ShowAlert("Unable to send email", "Make sure that there is a mail account configured on this device.");

            return Task.CompletedTask;
        }

        public Task SaveContact(Dictionary<String, Object> contactInfo)
        {
            // The dictionary must hold the keys Name, LastName, Work, Mobile and Email. A missing
            // key throws KeyNotFoundException, and a null value throws on ToString, before
            // anything is shown.
            AddressBookUI.ABNewPersonViewController controller = new ABNewPersonViewController();

            ABPerson person = new ABPerson();
            person.FirstName = contactInfo["Name"].ToString();
            person.LastName = contactInfo["LastName"].ToString();
            ABMutableMultiValue<String> phs = new ABMutableStringMultiValue();
            phs.Add(new Foundation.NSString(contactInfo["Work"].ToString()), new Foundation.NSString("Work"));
            phs.Add(new Foundation.NSString(contactInfo["Mobile"].ToString()), new Foundation.NSString("Mobile"));
            person.SetPhones(phs);
            ABMutableMultiValue<String> emails = new ABMutableStringMultiValue();
            emails.Add(new Foundation.NSString(contactInfo["Email"].ToString()), new Foundation.NSString("Email"));
            person.SetEmails(emails);
            controller.DisplayedPerson = person;
            // The new-person controller is presented inside a navigation controller, which
            // provides the bar for its buttons.
            UINavigationController nav = new UINavigationController(controller);

            controller.NewPersonComplete += (object sender, ABNewPersonCompleteEventArgs e) =>
            {
                // The root controller dismisses the form first. e.Completed then selects the
                // success or failure message.
                UIApplication.SharedApplication.KeyWindow.RootViewController.DismissViewController(true, null);

                if (e.Completed)
                {
                    UIAlertView view = new UIAlertView(Localization.Strings.contact_save_title, Localization.Strings.contact_save_success, null, "Ok", null);
                    view.Show();
                }
                else
                {
                    UIAlertView view = new UIAlertView(Localization.Strings.contact_save_title, Localization.Strings.contact_save_fail, null, "Ok", null);
                    view.Show();
                }
            };

            UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(nav, true, null);

            return Task.CompletedTask;
        }

        public Task NavigateMap(String title, String strLat, String strLong)
        {
            CLLocationCoordinate2D coords = new CLLocationCoordinate2D(Convert.ToDouble(strLat), Convert.ToDouble(strLong));
            MKPlacemark place = new MKPlacemark(coords, new MKPlacemarkAddress { Street = title });
            MKMapItem destination = new MKMapItem(place);
            destination.Name = title;

            var span = new MKCoordinateSpan(0.01, 0.01);
            var options = new MKLaunchOptions();
            options.DirectionsMode = MKDirectionsMode.Driving;
            options.MapCenter = coords;
            options.MapType = MKMapType.Hybrid;
            options.MapSpan = span;
            // The current location comes first and the destination second, so Maps plans driving
            // directions from the user to the placemark.
            MKMapItem[] items = new MKMapItem[]
            {
                MKMapItem.MapItemForCurrentLocation(),
                destination
            };
            MKMapItem.OpenMaps(items, options);

            return Task.CompletedTask;
        }

        public Task NavigateUrl(String url)
        {
            // Unlike the call and text methods, a URL that cannot be opened is ignored without an
            // alert.
            NSUrl nsurl = new NSUrl(url);
            if (UIApplication.SharedApplication.CanOpenUrl(nsurl))
                UIApplication.SharedApplication.OpenUrl(nsurl);

            return Task.CompletedTask;
        }
    }
}
