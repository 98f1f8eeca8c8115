// BraraTor shared core: the controls made of stock views (signature, image picker with annotation, file uploader).
using System;
using System.Collections.Generic;
using System.IO;
using BraraTor.Data;
using BraraTor.Data.Models;
using BraraTor.UI.Controls.Custom.SignaturePad;
using Xamarin.Forms;
using XLabs.Ioc;

namespace BraraTor.UI.Controls
{
    public class MiracleSignaturePad : SignaturePadView
    {
        /// <summary>
        /// This registers Signature with the pad as owner and null as default.
        /// </summary>
        public static readonly BindableProperty SignatureProperty = Bindable.Create<MiracleSignaturePad, FileData>(nameof(Signature));

        // The saved signature image, null when none.
        public FileData Signature { get { return (FileData)GetValue(SignatureProperty); } set { SetValue(SignatureProperty, value); } }
        public string ID { get; set; }
        public string SuggestedFileName { get; set; }
        // Strokes of a stored signature, loaded back into the pad.
        public List<DrawPoint> DrawPoints { get; set; } = new List<DrawPoint>();

        public void GenerateImageFileName(string id)
        {
            // For example, id "7" gives "Signature_7_" followed by 17 digits of local time down to
            // milliseconds, then ".png". A null or empty id drops the id part, and two calls in
            // the same millisecond give the same name.
            SuggestedFileName = "Signature_" + (string.IsNullOrEmpty(id) ? "" : id + "_") + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png";
        }

        // The renderer wrote the signature to path (fullPath on disk).
        public void SetNewSignature(string path, string fullPath)
        {
            // The name and type come from path but the size comes from fullPath, so both must name
            // the same file; FileInfo.Length throws if fullPath does not exist. For example,
            // "sig/a.png" gives FileName "a.png" and FileType ".png", with the dot kept.
            Signature = new FileData
            {
                FilePath = path,
                FileName = Path.GetFileName(path),
                FileType = Path.GetExtension(path),
                FileSize = new FileInfo(fullPath).Length,
                IsPrivate = true
            };
        }
    }

    public class MiracleImagePicker : ContentView
    {
        public static readonly BindableProperty ValueProperty = Bindable.Create<MiracleImagePicker, FileData>(nameof(Value));

        public MiracleImagePicker()
        {
            // Image and AnnotateButton are created by property initializers, so they exist before
            // this constructor body runs.
            Content = new StackLayout { Children = { Image, AnnotateButton } };
        }

        public Image Image { get; } = new Image();
        public Button AnnotateButton { get; } = new Button { Text = "Annotate" };
        // The picked image.
        public FileData Value { get { return (FileData)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        // Name of the file the annotation strokes are drawn to before merging.
        public string GetAnnotatedImageName()
        {
            // Value must be set. For example, FilePath "photos/img1.jpg" gives
            // "img1_annotation.png", with the folder and the original extension dropped.
            return Path.GetFileNameWithoutExtension(Value.FilePath) + "_annotation.png";
        }

        // The annotated image replaces the picked one.
        public void SetNewImage(string path)
        {
            // The size is read through the resolved IFileSystem with the same path string, and
            // IsPrivate stays false.
            Value = new FileData
            {
                FilePath = path,
                FileName = Path.GetFileName(path),
                FileType = Path.GetExtension(path),
                FileSize = Resolver.Resolve<IFileSystem>().GetFileSize(path)
            };
        }
    }

    public class MiracleUploader : ContentView
    {
        public static readonly BindableProperty FilePathProperty = Bindable.Create<MiracleUploader, string>(nameof(FilePath));
        public static readonly BindableProperty ValueProperty = Bindable.Create<MiracleUploader, FileData>(nameof(Value));

        public MiracleUploader()
        {
            // The entry and the browse button sit side by side in one horizontal row.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { TextBox, BrowseButton } };
        }

        public Entry TextBox { get; } = new Entry();
        public Button BrowseButton { get; } = new Button { Text = "Browse" };
        public string FilePath { get { return (string)GetValue(FilePathProperty); } set { SetValue(FilePathProperty, value); } }
        // The chosen file, with its open stream.
        public FileData Value { get { return (FileData)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        /// <summary>
        /// Resets the path, the text and Value, disposing the chosen file's stream first; it also
        /// works when Value or its Stream is null.
        /// </summary>
        public void clearFileName()
        {
            FilePath = null;
            TextBox.Text = "";
            if (Value != null && Value.Stream != null)
                Value.Stream.Dispose();
            Value = null;
        }
    }
}
