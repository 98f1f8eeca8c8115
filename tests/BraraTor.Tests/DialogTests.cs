/*
 * Drives the IDialogs service resolved from XLabs' Resolver and checks what each call puts on
 * screen. Each test starts TestApp, opens a dialog or loader, and finds labels, buttons and
 * indicators with TestApp.OnScreen. It then taps buttons with TestApp.Tap and reads the returned
 * task's result. A tapped button both completes the task and removes the dialog's views. Showing a
 * prompt removes any open loader, and opening one dialog while another is shown replaces the
 * first.
 */
using System.Linq;
using System.Threading.Tasks;
using BraraTor.iOS.UI.Dialogs;
using BraraTor.UI;
using UIKit;
using Xamarin.Forms;
using XLabs.Ioc;
using Xunit;

namespace BraraTor.Tests
{
    public class DialogTests
    {
        [Fact]
        public void ConfirmCompletesWithTheTappedButton()
        {
            TestApp.Start();
            var dialogs = Resolver.Resolve<IDialogs>();

            // Confirm returns a task that stays pending until one of its two buttons is tapped.
            var yes = dialogs.Confirm("Delete", "Delete it?", "Yes", "No");
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Delete it?");
            TestApp.Button("No");
            TestApp.Tap(TestApp.Button("Yes"));
            // Tapping Yes completes the task with true and removes the message from the screen.
            Assert.True(yes.IsCompleted && yes.Result);
            Assert.DoesNotContain(TestApp.OnScreen<UILabel>(), l => l.Text == "Delete it?");

            var no = dialogs.Confirm("Delete", "Delete it?", "Yes", "No");
            TestApp.Tap(TestApp.Button("No"));
            Assert.False(no.Result);
            // A MessageDialog is also built directly and disposed without ever being shown.
            new MessageDialog(UIScreen.MainScreen.Bounds).Dispose();
        }

        [Fact]
        public void PromptHasOneButtonAndHidesTheLoader()
        {
            TestApp.Start();
            var dialogs = Resolver.Resolve<IDialogs>();
            // A progress of -1 opens the loader in spinner mode. The prompt must then take its
            // place.
            dialogs.ShowLoader("Please Wait", "Working...", -1);
            var loader = TestApp.OnScreen<ProgressDialog>().Single();

            var prompt = dialogs.Prompt("Saved", "All done", "Ok");
            Assert.Empty(TestApp.OnScreen<ProgressDialog>());
            Assert.Null(loader.Superview);
            // A prompt offers only its one button, so no visible Cancel button may be on screen.
            Assert.DoesNotContain(TestApp.OnScreen<UIButton>(), b => !b.Hidden && b.Title(UIControlState.Normal) == "Cancel");
            TestApp.Tap(TestApp.Button("Ok"));
            Assert.True(prompt.Result);

            // A null message still shows the prompt, and Ok completes it with true.
            var bare = dialogs.Prompt("Saved", null, "Ok");
            TestApp.Tap(TestApp.Button("Ok"));
            Assert.True(bare.Result);
        }

        [Fact]
        public void LoaderShowsSpinnerThenProgressUntilHidden()
        {
            TestApp.Start();
            var dialogs = Resolver.Resolve<IDialogs>();

            // A negative progress shows an animating spinner with the progress bar hidden.
            dialogs.ShowLoader("Please Wait", "Working...", -1);
            var spinner = TestApp.OnScreen<UIActivityIndicatorView>().Single();
            var bar = TestApp.OnScreen<UIProgressView>().Single();
            Assert.True(spinner.IsAnimating && !spinner.Hidden);
            Assert.True(bar.Hidden);
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Working...");

            // A real fraction switches the loader: the spinner stops and hides, and the bar shows
            // 0.5.
            dialogs.UpdateLoader("Please Wait", "Half", 0.5f);
            Assert.True(spinner.Hidden && !spinner.IsAnimating);
            Assert.False(bar.Hidden);
            Assert.Equal(0.5f, bar.Progress);

            dialogs.HideLoader();
            Assert.Empty(TestApp.OnScreen<ProgressDialog>());
        }

        [Fact]
        public void ShowDialogRendersTheViewAndCompletesOnOk()
        {
            TestApp.Start();
            var dialogs = Resolver.Resolve<IDialogs>();
            var content = new Label { Text = "Pick a pump" };

            // With no button texts given, the confirming button is titled "Yes", and tapping it
            // completes the task with true.
            var shown = dialogs.ShowDialog(content, null, null, "Title");
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Pick a pump");
            TestApp.Tap(TestApp.Button("Yes"));
            Assert.True(shown.IsCompleted && shown.Result);
            Assert.DoesNotContain(TestApp.OnScreen<UILabel>(), l => l.Text == "Pick a pump");

            // Null content still opens the dialog, and tapping the cancel text "Back" yields
            // false.
            var empty = dialogs.ShowDialog(null, null, null, "Title", "Go", "Back");
            TestApp.Tap(TestApp.Button("Back"));
            Assert.False(empty.Result);

            string cancelled = null;
            dialogs.ShowDialog(new Label { Text = "Pick a pump" }, null, null, "Title");
            // The third argument is called with the tapped button's text. Opening this dialog must
            // also replace the "Pick a pump" dialog still on screen.
            var other = dialogs.ShowDialog(new Label { Text = "Pick a tank" }, null, n => Task.FromResult((cancelled = n) != null), "Title", "Go", "Back");
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Pick a tank");
            Assert.DoesNotContain(TestApp.OnScreen<UILabel>(), l => l.Text == "Pick a pump");
            TestApp.Tap(TestApp.Button("Back"));
            // The callback saw "Back", and the task completed false even though the callback
            // returned true.
            Assert.True(other.IsCompleted && !other.Result && cancelled == "Back");
        }
    }
}
