/*
 * Hosts a MiracleImagePicker on iOS and lets the user draw annotations over its current image.
 * When a new element with an AnnotateButton is attached, the renderer subscribes to the button and
 * prepares a SignaturePadView. A click opens a Dialog that holds a SignaturePadContainer, shown on
 * the root superview with the image as the background. On save, the drawn strokes are rendered at
 * the base image's size, written as a PNG under the annotation name, merged with the base image,
 * handed to SetNewImage, and then the preview is reloaded through LoadFileData. CleanUp releases
 * the pad, dialog, container, file system and stroke color when an old element is detached, and
 * OnElementChanged recreates the ones the next element needs.
 */
using System;
using CoreGraphics;
using Foundation;
using BraraTor.Data;
using BraraTor.Data.Models;
using BraraTor.iOS.Data;
using BraraTor.iOS.UI.Renderers.Support.Utils;
using BraraTor.Logging;
using BraraTor.UI.Controls;
using BraraTor.UI.Utils;
using SignaturePad2;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using XLabs.Ioc;

namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleImagePickerRenderer : ViewRenderer<MiracleImagePicker, UIView>
    {

        /// <summary>
        /// Used by the annotation save path; LoadFileData resolves its own IFileSystem instead.
        /// CleanUp nulls this field and OnElementChanged recreates it.
        /// </summary>
        FileSystem_iOS fileSystem = new FileSystem_iOS();
        private static Logger log = Logger.GetInstance("MiracleImagePickerRenderer iOS");

        private Dialog signatureDialog;
        UIView pageView;

        private SignaturePadView signaturePad;

        /// <summary>
        /// Default stroke color. After each non-blank save it is replaced with the container's
        /// color, so the next dialog opens with the last color used.
        /// </summary>
        private UIColor strokeColor = Color.FromHex("#42C0FB").ToUIColor();
        public UIColor StrokeColor
        {
            get { return strokeColor; }
            set { strokeColor = value; }
        }

        private SignaturePadContainer container;

        protected override void OnElementChanged(ElementChangedEventArgs<MiracleImagePicker> e)
        {

            // CleanUp runs before the new element is set up, so the fields it nulls are refilled
            // just below.
            if (e.OldElement != null)
            {
                // Unsubscribe handlers
                CleanUp(e);
            }

            if (e.NewElement != null)
            {
                if (fileSystem == null) fileSystem = new FileSystem_iOS();
                if (strokeColor == null) strokeColor = Color.FromHex("#42C0FB").ToUIColor();
                // Without an AnnotateButton no click handler is attached, and the pad stays unset.
                if (e.NewElement.AnnotateButton != null)
                {
                    e.NewElement.AnnotateButton.Clicked += AnnotateButton_Clicked;
                    signaturePad = new SignaturePadView();
                    signaturePad.Caption.Hidden = true;
                    signaturePad.SignatureLine.Hidden = true;
                    signaturePad.StrokeWidth = 2;
                }
            }


            base.OnElementChanged(e);
        }

        private void CleanUp(ElementChangedEventArgs<MiracleImagePicker> e)
        {
            if (e.OldElement.AnnotateButton != null) e.OldElement.AnnotateButton.Clicked -= AnnotateButton_Clicked;
            if (signaturePad != null) signaturePad.Dispose();
            signaturePad = null;
            if (signatureDialog != null) { signatureDialog.Dispose(); signatureDialog = null; }
            pageView = null;
            if (container != null) container.Dispose();
            container = null;
            fileSystem = null;
            if (strokeColor != null) strokeColor.Dispose();
            strokeColor = null;

        }

        /// <summary>
        /// Looks the path up with the second argument false, unlike the save path. If fileData is
        /// null or no path is found, the source stays null and the image is cleared. The assignment
        /// is posted to the main thread because it updates a UI widget.
        /// </summary>
        public void LoadFileData(FileData fileData)
        {

            IFileSystem fileSystem = Resolver.Resolve<IFileSystem>();

            // Load image.
            ImageSource source = null;

            if (fileData != null)
            {
                var filePath = fileSystem.GetFilePath(fileData.FilePath, false);
                if (filePath != null)
                {
                    source = ImageUtils.GetImageSource(filePath);
                }
            }

            // Ensure on screen thread, as the image widget must be updated...
            Device.BeginInvokeOnMainThread(() =>
            {
                Element.Image.Source = source;
            });

        }


        private void AnnotateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without a file path there is nothing to annotate, and the click does nothing.
                if (Element.Value != null && !String.IsNullOrEmpty(Element.Value.FilePath)) // All media files are assumed to be non-cached locally.
                {
                    // A pad created here has its caption and signature line hidden, but unlike the
                    // one made in OnElementChanged it gets no StrokeWidth setting.
                    if (signaturePad == null)
                    {
                        signaturePad = new SignaturePadView();
                        signaturePad.Caption.Hidden = true;
                        signaturePad.SignatureLine.Hidden = true;
                    }

                    // Computed once per click. The save writes the stroke PNG under this name and
                    // then resolves its path for the merge.
                    var annotateImageName = Element.GetAnnotatedImageName();

                    Action onSave = (() =>
                    {

                        // A blank pad saves and merges nothing; the dialog has already been closed
                        // by the save callback.
                        if (signaturePad.IsBlank) return;

                        if (container != null) StrokeColor = container.StrokeColor;

                        // The autorelease pool drains native objects created during the image work
                        // when the block ends.
                        using (new NSAutoreleasePool())
                        {

                            var imageFilePath = Element.Value.FilePath;

                            // Check if it is a marked PNG image.
                            bool isPNG = imageFilePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
                            // A null or empty path skips the whole save.
                            string path = fileSystem.GetFilePath(Element.Value.FilePath, true, true);
                            if (!String.IsNullOrEmpty(path))
                            {
                                using (var baseImage = UIImage.FromFile(path))
                                {
                                    // The strokes are rendered at the base image's size so the two
                                    // images have matching dimensions when merged.
                                    using (var signedImage = signaturePad.GetImage(new CGSize(baseImage.Size), false, true))
                                    {

                                        // Clearing the pad once its image is captured lets the
                                        // next dialog start blank.
                                        signaturePad.Clear();

                                        // Copy the new image data.
                                        using (var inputStream = signedImage.AsPNG().AsStream())
                                        {
                                            using (var outputStream = fileSystem.OpenWrite(annotateImageName, true))
                                            {
                                                inputStream.CopyTo(outputStream);
                                                inputStream.Flush();
                                            }
                                        }
                                    }

                                    // Resolve merged image path.
                                    string newImagePath = fileSystem.GetFilePath(annotateImageName, true);

                                    // Merge images.
                                    var mergedPath = ImageUtils.MergeImages(path, newImagePath, (float)baseImage.Size.Width, (float)baseImage.Size.Height, isPNG);

                                    // The element receives the merged file, and the preview is
                                    // then reloaded from Element.Value.
                                    Element.SetNewImage(mergedPath);

                                    LoadFileData(Element.Value);
                                }
                            }
                        }
                    });

                    // A new container is built on each click. Save closes the dialog and then runs
                    // onSave; cancel clears the pad and closes the dialog.
                    container = new SignaturePadContainer(signaturePad, () =>
                    {
                        signatureDialog.removeAnimate();
                        onSave();

                    }, () =>
                    {
                        signaturePad.Clear();
                        signatureDialog.removeAnimate();

                    }, true, StrokeColor)
                    {
                        SignaturePadBackgroundImagePath = fileSystem.GetFilePath(Element.Value.FilePath, true)
                    };

                    signatureDialog = new Dialog("Annotate")
                    {
                        PopupView = container,
                    };

                    // Walks up to the topmost superview once and caches it, so the dialog is laid
                    // over the whole view hierarchy. This requires the renderer to already have a
                    // superview.
                    if (pageView == null)
                    {
                        // Find the page view.
                        pageView = this.Superview;
                        while (pageView.Superview != null)
                        {
                            pageView = pageView.Superview;
                        }
                    }

                    // Ends any active text editing before the dialog appears.
                    pageView.EndEditing(true);

                    signatureDialog.showInView(pageView, true);
                }
            }
            catch (Exception ex)
            {
                // Only errors raised while the dialog is being set up land here. onSave runs later
                // from the container callbacks, outside this try.
                log.error("Error on photo merging", ex);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// Exceptions from the base dispose are reported to InsightsFacade instead of propagating.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            try
            {
                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                InsightsFacade.Report(ex);
            }

        }

    }
}
