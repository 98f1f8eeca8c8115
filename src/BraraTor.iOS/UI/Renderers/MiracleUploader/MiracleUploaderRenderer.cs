/*
 * Adds a file picker to an uploader control on iOS. Tapping the element's browse button clears its
 * file name and presents the system document picker for text, image, audio, PDF and office
 * formats. The picked URL goes through DidPickDocument, which shows an error toast for names that
 * are too long, unsupported types, and files at or over the configured size limit. Otherwise it
 * stores the path, the text and an open FileData stream on the element. OnElementChanged hooks the
 * button's Clicked event, and Cleanup unhooks it from the replaced element.
 */
using System;
using Foundation;
using BraraTor.Logging;
using BraraTor.UI.Controls;
using BraraTor.UI.Utils;
using MobileCoreServices;
using UIKit;
using Xamarin.Forms.Platform.iOS;

namespace BraraTor.iOS.UI.Renderers.MiracleUploader
{
    public class MiracleUploaderRenderer : ViewRenderer<BraraTor.UI.Controls.MiracleUploader, UIView>
    {

        #region Fields
        /// <summary>
        /// A single static logger is shared by every renderer instance and used for picker
        /// failures.
        /// </summary>
        static Logger log = Logger.GetInstance("MiracleUploaderRenderer iOS");
        #endregion

        #region Public Methods
        protected override void OnElementChanged(ElementChangedEventArgs<BraraTor.UI.Controls.MiracleUploader> e)
        {
            if(e.OldElement != null)
            {
                Cleanup(e);
            }
            if(e.NewElement != null)
            {
                // With no browse button, nothing is attached and the picker cannot be opened from
                // this control.
                if(e.NewElement.BrowseButton != null)
                {
                   e.NewElement.BrowseButton.Clicked+= BrowseButton_Clicked;
                }
            }
			base.OnElementChanged(e);
        }
        #endregion

        #region Private Methods
        void Cleanup(ElementChangedEventArgs<BraraTor.UI.Controls.MiracleUploader> e)
        {
            if(e.OldElement.BrowseButton != null)
              e.OldElement.BrowseButton.Clicked -= BrowseButton_Clicked;
        }

        void BrowseButton_Clicked(object sender, EventArgs e)
        {
            // The previous selection is reset before the picker opens, so it stays reset even if
            // the user cancels.
            Element.clearFileName();
            try
            {
                // These uniform type identifiers set what the picker offers; the last six are the
                // legacy and Open XML word-processing, spreadsheet and presentation types.
                string[] documentTypes = { UTType.UTF8PlainText, UTType.PlainText, UTType.RTF, UTType.PNG, UTType.Text, UTType.PDF, UTType.Image, UTType.Audio, "com.microsoft.word.doc", "com.microsoft.excel.xls", "com.microsoft.powerpoint.ppt", "org.openxmlformats.wordprocessingml.document", "org.openxmlformats.presentationml.presentation", "org.openxmlformats.spreadsheetml.sheet" };

                // Import mode gives the app its own copy of the chosen file, whose path is read in
                // DidPickDocument.
                var documentPicker = new UIDocumentPickerViewController(documentTypes, UIDocumentPickerMode.Import);
                // Both the single-URL and the multi-URL events are handled, so a pick reaches
                // DidPickDocument whichever one is raised; when there are several URLs, only the
                // first is used.
                documentPicker.DidPickDocument += delegate (object s, UIDocumentPickedEventArgs pArgs) {
                    DidPickDocument(pArgs.Url);
                };
                documentPicker.DidPickDocumentAtUrls += delegate (object s, UIDocumentPickedAtUrlsEventArgs pArgs) {
                    if (pArgs.Urls.Length > 0)
                        DidPickDocument(pArgs.Urls[0]);
                };
                documentPicker.ModalPresentationStyle = UIModalPresentationStyle.Popover;

                UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(documentPicker, true,()=> { 
                
                });
                var pop = documentPicker.PopoverPresentationController;
                if (pop != null)
                {
                    pop.SourceView = UIApplication.SharedApplication.KeyWindow.RootViewController.View;
                    pop.PermittedArrowDirections = UIPopoverArrowDirection.Down;
                    if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
                    {
                        // Anchors a 500 by 500 rectangle centred horizontally at the bottom of the
                        // root view: on a 1024 by 768 root it starts at x 262, y 268.
                        CoreGraphics.CGRect rect1 = new CoreGraphics.CGRect(((UIApplication.SharedApplication.KeyWindow.RootViewController.View.Frame.Width) - 500) / 2, UIApplication.SharedApplication.KeyWindow.RootViewController.View.Frame.Height - 500, 500, 500);
                        pop.SourceRect = rect1;
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are only logged; the user sees no message and the file name stays
                // cleared.
                log.error("Error occured while browsing the document to upload",ex);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// File Picker event handler
        /// </summary>
        /// <param name="url"></param>
        void DidPickDocument(NSUrl url)
        {
            // Access to the picked file's scope is requested first and released after all the
            // checks below.
            var securityScopedAccess = url.StartAccessingSecurityScopedResource();

            // Only the file-name part of the path is measured against the limit, not its
            // directories.
            if (System.IO.Path.GetFileName(url.Path).Length > FileUtils.MAX_FILE_NAME_SIZE)
            {
                // Each rejection posts a five-second error toast to the main thread and leaves the
                // element unchanged.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await UIUtils.ShowToastAsync("Error in file name or path.",
                    "File path character count exceeds the limit of " + FileUtils.MAX_FILE_NAME_SIZE + " character. Please rename the file or place it in a shorter file directory.", Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, 5000);
                });
            }
            else if (!FileUtils.isFileTypeSupported(url.Path))
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await UIUtils.ShowToastAsync(Localization.Strings.file_upload_unsupported_filetype_title,
                    Localization.Strings.file_upload_unsupported_filetype_message, Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, 5000);
                });
            }
            else
            {
                var fileData = System.IO.File.OpenRead(url.Path);
                // Converts bytes to megabytes by dividing by 1024×1024, so 5,242,880 bytes gives
                // 5.0; a file exactly at the limit is rejected too.
                double Mbs = fileData.Length / 1048576.0;
                if (Config.AppShellConfig.Settings.FileSizeLimitInMB <= Mbs)
                {
                    // The stream is closed only on rejection; on success it stays open and is
                    // handed to the element inside FileData.
                    fileData.Dispose();
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await UIUtils.ShowToastAsync(Localization.Strings.fileUploaderLimitTitle,
                        string.Format(Localization.Strings.fileUploaderLimitMessage,
                        Config.AppShellConfig.Settings.FileSizeLimitInMB), Toasts.Forms.Plugin.Abstractions.ToastNotificationType.Error, 5000);
                    });
                }
                else
                {
                    Element.FilePath = url.Path;
                    Element.TextBox.Text = url.Path;
                    Element.Value = new BraraTor.Data.Models.FileData()
                    {
                        FilePath = url.Path,
                        FileName = System.IO.Path.GetFileName(url.Path),
                        FileType = System.IO.Path.GetExtension(url.Path),
                        FileSize = fileData.Length,
                        IsPrivate = true,
                        Stream = fileData
                    };
                }
            }

            url.StopAccessingSecurityScopedResource();
        }
        #endregion
    }
}
