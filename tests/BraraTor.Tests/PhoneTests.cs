/*
 * Tests of the phone manager resolved from the XLabs container: calls, texts, links, email, saving
 * a contact and map directions. The results are read back from the UIApplication and UIAlertView
 * test doubles (OpenedUrls, CanOpenUrls, ShownAlerts) and from the controller presented on
 * TestApp.Root.
 */
using System.Collections.Generic;
using System.Linq;
using AddressBookUI;
using BraraTor.Telephony;
using MessageUI;
using UIKit;
using XLabs.Ioc;
using Xunit;

namespace BraraTor.Tests
{
    public class PhoneTests
    {
        /// <summary>
        /// Starts the app before resolving so the container registrations exist.
        /// </summary>
        static IMiraclePhoneManager Phone()
        {
            TestApp.Start();
            return Resolver.Resolve<IMiraclePhoneManager>();
        }

        [Fact]
        public void CallAndTextOpenTheirUrlsOrAlertWhenTheDeviceCannot()
        {
            var phone = Phone();
            phone.CallNumber("(555) 123 4567");
            phone.TextNumber("(555) 123 4567");
            phone.NavigateUrl("https://example.org/help");
            // Brackets and spaces are stripped from the number, so "(555) 123 4567" becomes
            // tel:5551234567 and sms:5551234567. A full URL is opened as given.
            Assert.Equal(new[] { "tel:5551234567", "sms:5551234567", "https://example.org/help" }, UIApplication.SharedApplication.OpenedUrls);

            UIApplication.SharedApplication.CanOpenUrls = false;
            phone.CallNumber("555");
            phone.TextNumber("555");
            Assert.Equal(new[] { "Unable to call number", "Unable to send text" }, UIAlertView.ShownAlerts.Select(a => a.Title));
            // When URLs cannot be opened, each call shows an alert instead, and the count stays at
            // the 3 URLs from the first part of the test.
            Assert.Equal(3, UIApplication.SharedApplication.OpenedUrls.Count);
        }

        [Fact]
        public void SendEmailPresentsTheComposerOrAlertsWithoutMail()
        {
            var phone = Phone();
            phone.SendEmail("ada@example.com");
            var composer = Assert.IsType<MFMailComposeViewController>(TestApp.Root.PresentedViewController);
            Assert.Equal(new[] { "ada@example.com" }, composer.ToRecipients);
            composer.Finish(MFMailComposeResult.Sent);
            // Finishing the composer dismisses it; the dismissal completes through queued work,
            // hence the wait.
            TestApp.DrainUntil(() => TestApp.Root.PresentedViewController == null);

            // CanSendMail is static, so it is restored in finally so that a throwing call does not
            // leave mail disabled for other tests.
            MFMailComposeViewController.CanSendMail = false;
            try
            {
                phone.SendEmail("ada@example.com");
            }
            finally
            {
                MFMailComposeViewController.CanSendMail = true;
            }
            Assert.Null(TestApp.Root.PresentedViewController);
            Assert.Equal("Unable to send email", UIAlertView.ShownAlerts.Single().Title);
        }

        [Fact]
        public void SaveContactPresentsThePersonAndAlertsTheOutcome()
        {
            var phone = Phone();
            phone.SaveContact(new Dictionary<string, object>
            {
                { "Name", "Ada" }, { "LastName", "Lovelace" }, { "Work", "555 1" }, { "Mobile", "555 2" }, { "Email", "ada@example.com" }
            });

            var nav = Assert.IsType<UINavigationController>(TestApp.Root.PresentedViewController);
            var form = Assert.IsType<ABNewPersonViewController>(nav.ViewControllers[0]);
            var person = form.DisplayedPerson;
            Assert.Equal("Ada Lovelace", person.FirstName + " " + person.LastName);
            Assert.Equal(new[] { "555 1", "555 2" }, person.GetPhones().GetValues());
            // Phone labels follow the dictionary keys Work and Mobile, in that order.
            Assert.Equal(new[] { "Work", "Mobile" }, Enumerable.Range(0, 2).Select(i => person.GetPhones()[i].Label.ToString()));
            Assert.Equal(new[] { "ada@example.com" }, person.GetEmails().GetValues());

            // Finish(true) dismisses the form and shows the localized success message.
            form.Finish(true);
            Assert.Null(TestApp.Root.PresentedViewController);
            Assert.Equal(BraraTor.Localization.Strings.contact_save_success, UIAlertView.ShownAlerts.Last().Message);
        }

        [Fact]
        public void NavigateMapOpensDrivingDirectionsFromHere()
        {
            var phone = Phone();
            phone.NavigateMap("Office", "52.37", "4.89");
            // The place name is not used; the URL asks for driving directions (dirflg=d) from
            // Current Location to "lat,lng".
            Assert.Equal("http://maps.apple.com/?saddr=Current%20Location&daddr=52.37,4.89&dirflg=d", UIApplication.SharedApplication.OpenedUrls.Single());
        }
    }
}
