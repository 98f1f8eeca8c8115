/*
 * Tests of signature capture and photo annotation. Each test taps a native button by its title to
 * open a SignaturePad2 pad, draws with AddStroke, then taps Save or Cancel. It then decodes the
 * written PNG with SkiaSharp and checks the element's properties. The test class starts a fresh
 * app per test, and saved signatures land in TestApp.Library.
 */
using System.IO;
using System.Linq;
using BraraTor.Data.Models;
using BraraTor.iOS.UI.Renderers;
using BraraTor.UI.Controls;
using CoreGraphics;
using Foundation;
using SkiaSharp;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;
using FormsPad = BraraTor.UI.Controls.Custom.SignaturePad.SignaturePadView;
using Pad = SignaturePad2.SignaturePadView;

namespace BraraTor.Tests
{
    public class SignatureTests
    {
        /// <summary>
        /// Pure red so that decoded pixels can be compared with SKColors.Red.
        /// </summary>
        static readonly Color Red = new Color(1, 0, 0);

        public SignatureTests() => TestApp.Start();

        static Pad OpenPad(UIView view, string button)
        {
            TestApp.Tap(TestApp.Find<UIButton>(view).Single(b => b.Title(UIControlState.Normal) == button));
            // Several pads can exist; only the one attached to a window is the one on screen.
            return TestApp.OnScreen<Pad>().Single(p => p.Window != null);
        }

        static MiracleSignaturePadRenderer Signature(MiracleSignaturePad pad) => TestApp.Show<MiracleSignaturePadRenderer>(pad, 300, 200);

        [Fact]
        public void SignThenSaveWritesThePngAndShowsIt()
        {
            var element = new MiracleSignaturePad { CaptionText = "Sign here", CaptionTextColor = Red, PromptText = ">>", StrokeColor = Red, StrokeWidth = 4, ID = "7" };
            var renderer = Signature(element);

            var pad = OpenPad(renderer.Control, "Sign");
            // The screen that opens shows a label matching the button title "Sign".
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Sign");
            Assert.Equal("Sign here", pad.Caption.Text);
            Assert.Equal(Red.ToUIColor(), pad.Caption.TextColor);
            Assert.Equal(">>", pad.SignaturePrompt.Text);
            Assert.Equal(Red.ToUIColor(), pad.StrokeColor);
            Assert.Equal(4f, pad.StrokeWidth);

            pad.AddStroke(new CGPoint(10, 10), new CGPoint(100, 60), new CGPoint(150, 20));
            TestApp.Tap(TestApp.Button("Save"));

            // The PNG goes to Library under SuggestedFileName, which starts "Signature_<ID>_", and
            // Signature.FilePath holds that same relative name.
            var saved = Path.Combine(TestApp.Library, element.SuggestedFileName);
            Assert.StartsWith("Signature_7_", element.SuggestedFileName);
            Assert.Equal(element.SuggestedFileName, element.Signature.FilePath);
            using (var bitmap = SKBitmap.Decode(saved))
                Assert.Contains(Enumerable.Range(0, bitmap.Width), x => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y) == SKColors.Red));
            Assert.NotNull(TestApp.Find<UIImageView>(renderer.Control).Single().Image);

            // Clear drops the element's Signature and empties the preview image.
            TestApp.Tap(TestApp.Find<UIButton>(renderer.Control).Single(b => b.Title(UIControlState.Normal) == "Clear"));
            Assert.Null(element.Signature);
            Assert.Null(TestApp.Find<UIImageView>(renderer.Control).Single().Image);

            var other = new MiracleSignaturePad { ID = "8" };
            // After SetElement, the renderer's buttons act on the new element.
            renderer.SetElement(other);
            OpenPad(renderer.Control, "Sign").AddStroke(new CGPoint(10, 10), new CGPoint(100, 60));
            TestApp.Tap(TestApp.Button("Save"));
            Assert.NotNull(other.Signature);
        }

        [Fact]
        public void CancelOrABlankSaveWritesNothing()
        {
            var element = new MiracleSignaturePad();
            var renderer = Signature(element);

            var pad = OpenPad(renderer.Control, "Sign");
            // Saving a blank pad writes nothing. Cancel after drawing throws the strokes away,
            // leaving the pad blank again.
            TestApp.Tap(TestApp.Button("Save"));
            pad = OpenPad(renderer.Control, "Sign");
            pad.AddStroke(new CGPoint(10, 10), new CGPoint(100, 60));
            TestApp.Tap(TestApp.Button("Cancel"));

            Assert.Null(element.Signature);
            Assert.Empty(Directory.GetFiles(TestApp.Library, "Signature_*"));
            Assert.True(pad.IsBlank);
        }

        [Fact]
        public void FormsPadShowsTheElementsTextsAndHandsBackItsDrawing()
        {
            var element = new FormsPad { CaptionText = "Caption", PromptText = "X", StrokeColor = Red, StrokeWidth = 5 };
            var pad = (Pad)TestApp.Show<SignaturePadViewRenderer>(element, 300, 200).Control;
            Assert.Equal("Caption", pad.Caption.Text);
            Assert.Equal("X", pad.SignaturePrompt.Text);
            Assert.Equal(Red.ToUIColor(), pad.StrokeColor);
            // The element's IsBlank and Points follow the native pad. One stroke through (5,5) and
            // (50,40) gives X values 5 and 50.
            Assert.True(element.IsBlank);

            pad.AddStroke(new CGPoint(5, 5), new CGPoint(50, 40));
            Assert.False(element.IsBlank);
            Assert.Equal(new[] { 5f, 50f }, element.Points.Select(p => p.X));
            using (var image = SKBitmap.Decode(element.GetImage(BraraTor.UI.Controls.Custom.SignaturePad.ImageFormatType.Png)))
                Assert.True(image.Width > 0);
        }

        [Fact]
        public void AnnotateMergesStrokesOverThePhotoInTheChosenColour()
        {
            TestApp.WritePng(Path.Combine(TestApp.Documents, "photo.png"), 300, 200);
            var picker = new MiracleImagePicker { Value = new FileData { FilePath = "Documents/photo.png" } };
            var renderer = TestApp.Show<MiracleImagePickerRenderer>(picker, 300, 400);

            // The first view in the key window holds the Annotate button.
            var pad = OpenPad(TestApp.Find<UIView>(UIApplication.SharedApplication.KeyWindow).First(), "Annotate");
            Assert.Contains(TestApp.OnScreen<UILabel>(), l => l.Text == "Annotate");
            Assert.NotNull(pad.BackgroundColor);
            TestApp.Tap(TestApp.Button("Pick Color"));
            // Choosing a colour in the shown picker sets the pad's stroke colour after a drain.
            AdvancedColorPicker.ColorPickerViewController.Shown.Choose(UIColor.Green);
            MainQueue.Drain();
            Assert.Equal(UIColor.Green, pad.StrokeColor);

            pad.AddStroke(new CGPoint(0, 100), new CGPoint(300, 100));
            TestApp.Tap(TestApp.Button("Save"));

            // The merged image is saved under a path containing "_merged_" and keeps the photo's
            // 300×200 size. The photo written above is expected to show red at (10,10), and the
            // green stroke across y=100 is expected to show as Lime at (150,100).
            Assert.Contains("_merged_", picker.Value.FilePath);
            using (var merged = SKBitmap.Decode(picker.Value.FilePath))
            {
                Assert.Equal((300, 200), (merged.Width, merged.Height));
                Assert.Equal(SKColors.Red, merged.GetPixel(10, 10));
                Assert.Equal(SKColors.Lime, merged.GetPixel(150, 100));
            }
            // The picker's Image source is updated later, so the test waits for it to point at the
            // merged file.
            TestApp.DrainUntil(() => picker.Image.Source is FileImageSource source && source.File == picker.Value.FilePath);

            var other = new MiracleImagePicker { Value = picker.Value };
            renderer.SetElement(other);
            other.AnnotateButton.SendClicked();
            TestApp.OnScreen<Pad>().Single(p => p.Window != null).AddStroke(new CGPoint(0, 50), new CGPoint(300, 50));
            TestApp.Tap(TestApp.Button("Save"));
            // Annotating again writes a new merged file with a path different from the first.
            Assert.NotEqual(picker.Value.FilePath, other.Value.FilePath);
        }
    }
}
