/*
 * Shows modal message, custom-view and progress overlays on iOS, and keeps at most one of each in
 * a field. The Create helpers size a new overlay to the screen bounds and add it to the key
 * window's root view controller. Prompt, Confirm and ShowDialog first hide any progress overlay.
 * They then hook the overlay's OnHide event to a TaskCompletionSource, so the caller can await the
 * chosen button. Each OnHide handler clears its field, so the next call builds a fresh overlay
 * instead of reusing a hidden one.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CoreGraphics;
using BraraTor.iOS.UI.Dialogs;
using BraraTor.UI;
using UIKit;
using Xamarin.Forms;

namespace BraraTor.iOS.UI
{
    public class Dialogs_IOS : IDialogs
    {
        /// <summary>
        /// Set by the Create helpers and cleared by the OnHide handlers or by hiding the loader;
        /// null means no overlay of that kind exists.
        /// </summary>
        MessageDialog messageDialog;
        ViewDialog viewDialog;
        ProgressDialog progressDialog;

        void CreateMessageDialog(String title = "", String message = "", bool showClose = false, String okButtonText = "Ok", String cancelButtonText = null)
        {
            CGRect bounds = UIScreen.MainScreen.Bounds;

            // iOS 7.1 -- Workaround
            if (((UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeLeft) ||
                (UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeRight)) &&
               (bounds.Size.Height > bounds.Size.Width))
            {
                // For example, bounds of 320x568 reported while in landscape become 568x320, so
                // the overlay spans the wider screen.
                bounds.Size = new CGSize(bounds.Size.Height, bounds.Size.Width);
            }

            messageDialog = new MessageDialog(bounds, title, message, okButtonText, cancelButtonText);
            UIApplication.SharedApplication.KeyWindow.RootViewController.Add(messageDialog.View);
        }

        void CreateViewDialog(View view, String title = "", String positiveButtonText = "Yes", String negativeButtonText = "No")
        {
            CGRect bounds = UIScreen.MainScreen.Bounds;

            // iOS 7.1 -- Workaround
            if (((UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeLeft) ||
                (UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeRight)) &&
               (bounds.Size.Height > bounds.Size.Width))
            {
                bounds.Size = new CGSize(bounds.Size.Height, bounds.Size.Width);
            }

            viewDialog = new ViewDialog(bounds, view, title, positiveButtonText, negativeButtonText);
            UIApplication.SharedApplication.KeyWindow.RootViewController.Add(viewDialog.View);
        }

        void CreateProgressDialog(String title = "", String message = "", float progress = -1)
        {
            CGRect bounds = UIScreen.MainScreen.Bounds;

            // iOS 7.1 -- Workaround
            if (((UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeLeft) ||
                (UIApplication.SharedApplication.StatusBarOrientation == UIInterfaceOrientation.LandscapeRight)) &&
               (bounds.Size.Height > bounds.Size.Width))
            {
                bounds.Size = new CGSize(bounds.Size.Height, bounds.Size.Width);
            }
            progressDialog = new ProgressDialog(bounds, title, message, progress);
            // The ProgressDialog object is added to the root view controller itself, while the
            // other two overlays add their View property.
            UIApplication.SharedApplication.KeyWindow.RootViewController.Add(progressDialog);
        }

        public void HideLoader()
        {
            try
            {
                if (progressDialog != null)
                {
                    progressDialog.Hide();
                    // This line is reached only when Hide did not throw. If Hide throws, the field
                    // keeps the old overlay and the exception is only written to debug output.
                    progressDialog = null;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Could not hide loader; Message: {0}; Stack: {1}", e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Reuses a progress overlay that is already showing by updating its texts and progress,
        /// and creates one only when none exists. UpdateLoader follows the same path.
        /// </summary>
        public void ShowLoader(String title = "Please Wait", String message = "Working...", float progress = -1)
        {
            if (progressDialog != null)
            {
                progressDialog.UpdateValues(title, message, progress);
            }
            else
            {
                CreateProgressDialog(title, message, progress);
            }
        }

        public void UpdateLoader(String title = "Please Wait", String message = "Working...", float progress = -1)
        {
            if (progressDialog != null)
            {
                progressDialog.UpdateValues(title, message, progress);
            }
            else
            {
                CreateProgressDialog(title, message, progress);
            }
        }

        public Task<bool> Prompt(String title = "", String message = "", String buttonText = "Ok")
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (messageDialog == null)
            {
                // The overlay is built with default texts; the real title, message and button
                // texts come from UpdateValues below.
                CreateMessageDialog();
            }
            if (progressDialog != null)
            {
                progressDialog.Hide();
                progressDialog = null;
            }
            // Covers the case where creation left the field null, in which case the task completes
            // at once with false.
            if (messageDialog != null)
            {
                messageDialog.OnHide += (result) =>
                {
                    // The field is cleared before the result is set, so the next Prompt or Confirm
                    // creates a new overlay.
                    if (messageDialog != null) messageDialog = null;
                    tcs.SetResult(result);
                };
                // Null goes in the position where Confirm passes its negative button text.
                messageDialog.UpdateValues(title, message, buttonText, null);
            }
            else
            {
                tcs.SetResult(false);
            }
            return tcs.Task;
        }

        public Task<bool> ShowDialog(View view,
            Func<string, Task<bool>> OKHandler,
            Func<string, Task<bool>> CancelHandler,
            String title = "",
            String positiveButtonText = "Yes",
            String negativeButtonText = "No")
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (viewDialog == null)
            {
                // UpdateValues below applies the view and texts again, so an overlay that already
                // exists also shows the newly passed view.
                CreateViewDialog(view, title, positiveButtonText, negativeButtonText);
            }
            if (progressDialog != null)
            {
                progressDialog.Hide();
                progressDialog = null;
            }
            if (viewDialog != null)
            {
                // Runs the callback that matches the button, passing that button's text, and waits
                // for it before completing the task. The caller's await therefore resumes only
                // after OKHandler or CancelHandler finishes. The callbacks' bool results do not
                // change the task's result.
                viewDialog.OnHide += async (result) =>
                {
                    if (viewDialog != null) viewDialog = null;
                    if (result && OKHandler != null) await OKHandler(positiveButtonText);
                    if (!result && CancelHandler != null) await CancelHandler(negativeButtonText);
                    tcs.SetResult(result);
                };
                viewDialog.UpdateValues(view, title, positiveButtonText, negativeButtonText);
            }
            else
            {
                tcs.SetResult(false);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Follows the same flow as Prompt, but passes negativeButtonText as the second button
        /// text.
        /// </summary>
        public Task<bool> Confirm(String title = "", String message = "", String positiveButtonText = "Yes", String negativeButtonText = "No")
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (messageDialog == null)
            {
                CreateMessageDialog();
            }
            if (progressDialog != null)
            {
                progressDialog.Hide();
                progressDialog = null;
            }
            if (messageDialog != null)
            {
                messageDialog.OnHide += (result) =>
                {
                    if (messageDialog != null) messageDialog = null;
                    tcs.SetResult(result);
                };
                messageDialog.UpdateValues(title, message, positiveButtonText, negativeButtonText);
            }
            else
            {
                tcs.SetResult(false);
            }
            return tcs.Task;
        }
    }
}
