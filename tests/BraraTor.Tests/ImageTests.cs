/*
 * Tests the image helpers of the iOS layer: ImageLibrary resizing and decoding, merging, the
 * UIImage extensions, MiracleUtils scaling and tinting, image-name and handler lookup, and saving
 * to the photo gallery. Source pictures come from TestApp.WritePng. The asserts treat those
 * pictures as red on their left half and blue on their right. Results are decoded with SkiaSharp,
 * and single pixels are compared to check both size and placement. The gallery tests reset the
 * shared PHPhotoLibrary state first, then wait on the save task while draining the main queue.
 */
using System.IO;
using BraraTor.iOS.Platform;
using BraraTor.iOS.UI;
using BraraTor.iOS.UI.Support;
using BraraTor.UI;
using BraraTor.UI.Enums;
using BraraTor.UI.Utils;
using BraraTor.Platform;
using Photos;
using SkiaSharp;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using XLabs.Ioc;
using Foundation;
using Xunit;

namespace BraraTor.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// Decodes a returned image stream so its size and pixels can be checked.
        /// </summary>
        static SKBitmap Decode(Stream stream) => SKBitmap.Decode(stream);

        /// <summary>
        /// Reads one pixel of a UIImage through its CGImage bitmap, as an SKColor.
        /// </summary>
        static SKColor Pixel(UIImage image, int x, int y) => image.CGImage.Bitmap.GetPixel(x, y);

        /// <summary>
        /// Each size gets its own file name, so pictures of different sizes do not overwrite each
        /// other.
        /// </summary>
        static UIImage Picture(int width, int height) => UIImage.FromFile(TestApp.WritePng(Path.Combine(TestApp.Documents, $"p{width}x{height}.png"), width, height));

        [Fact]
        public void ResizeFitsThePictureIntoTheSizeSwappedForLandscape()
        {
            TestApp.Start();
            var library = Resolver.Resolve<IImageLibrary>();
            var landscape = TestApp.WritePng(Path.Combine(TestApp.Documents, "land.png"), 400, 200);
            var portrait = TestApp.WritePng(Path.Combine(TestApp.Documents, "port.png"), 200, 400);

            // With true, the 400 by 200 landscape is fitted to the swapped size, 120 wide by 60
            // high. The halves stay red at x 10 and blue at x 110.
            using (var png = library.ResizeImage(landscape, 60, 120, true))
            using (var bitmap = Decode(png))
            {
                Assert.Equal(120, bitmap.Width);
                Assert.Equal(60, bitmap.Height);
                Assert.Equal(SKColors.Red, bitmap.GetPixel(10, 30));
                Assert.Equal(SKColors.Blue, bitmap.GetPixel(110, 30));
            }
            // Without the flag the result is JPEG, whose data starts with the FF D8 marker. A
            // portrait of 200 by 400 fits 60 by 120 unswapped.
            using (var jpeg = library.ResizeImage(portrait, 60, 120))
            {
                var bytes = new MemoryStream();
                jpeg.CopyTo(bytes);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.ToArray()[..2]);
                using (var bitmap = SKBitmap.Decode(bytes.ToArray()))
                    Assert.Equal((60, 120), (bitmap.Width, bitmap.Height));
            }
        }

        [Fact]
        public void MergeDrawsTheSecondImageOverTheFirst()
        {
            TestApp.Start();
            var background = TestApp.WritePng(Path.Combine(TestApp.Documents, "photo.png"), 100, 100);
            var strokes = Path.Combine(TestApp.Documents, "strokes.png");
            // The overlay is transparent except for a 10 by 10 lime square at the top-left corner.
            using (var overlay = new SKBitmap(100, 100))
            {
                overlay.Erase(SKColors.Transparent);
                for (int x = 0; x < 10; x++)
                    for (int y = 0; y < 10; y++)
                        overlay.SetPixel(x, y, SKColors.Lime);
                File.WriteAllBytes(strokes, overlay.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }

            // The overlay path is relative to the app home, and the merged file is written under
            // Documents.
            var merged = ImageUtils.MergeImages(background, "Documents/strokes.png", 50, 50, true);

            Assert.StartsWith(TestApp.Documents, merged);
            using (var bitmap = SKBitmap.Decode(merged))
            {
                // Merging into 50 by 50 halves everything. The lime square becomes 5 by 5, so
                // (2,2) is lime, and the background shows red on the left and blue on the right.
                Assert.Equal((50, 50), (bitmap.Width, bitmap.Height));
                Assert.Equal(SKColors.Lime, bitmap.GetPixel(2, 2));
                Assert.Equal(SKColors.Red, bitmap.GetPixel(10, 40));
                Assert.Equal(SKColors.Blue, bitmap.GetPixel(40, 40));
            }
        }

        [Fact]
        public void ImageFromByteArrayGivesNullForNullOrBadBytes()
        {
            TestApp.Start();
            // Null or undecodable bytes give null rather than throwing. Valid PNG bytes give an
            // image of the file's width.
            Assert.Null(ImageLibrary.ImageFromByteArray(null));
            Assert.Null(ImageLibrary.ImageFromByteArray(new byte[] { 1, 2, 3 }));
            var bytes = File.ReadAllBytes(TestApp.WritePng(Path.Combine(TestApp.Documents, "b.png"), 30, 20));
            Assert.Equal(30, (double)ImageLibrary.ImageFromByteArray(bytes).Size.Width);
        }

        [Fact]
        public void ImageExtensionsScaleLimitResizeAndCrop()
        {
            TestApp.Start();
            var picture = Picture(400, 200);

            // A factor of 0.5 halves the 400 width to 200. A factor above 1 returns the same
            // instance unscaled.
            Assert.Equal(200, (double)picture.ResizeImageWithAspectRatio(0.5f).Size.Width);
            Assert.Same(picture, picture.ResizeImageWithAspectRatio(2f));

            // Bounded by 100 by 100, 400 by 200 becomes 100 by 50. Bounds larger than the picture
            // return it untouched.
            var limited = picture.ResizeImageWithAspectRatio(100, 100);
            Assert.Equal((100d, 50d), ((double)limited.Size.Width, (double)limited.Size.Height));
            Assert.Same(picture, picture.ResizeImageWithAspectRatio(500, 500));

            // ResizeImage sets the exact size and ignores the aspect ratio.
            var exact = picture.ResizeImage(30, 70);
            Assert.Equal((30d, 70d), ((double)exact.Size.Width, (double)exact.Size.Height));

            // The crop from x 300 lies wholly in the blue right half, so both of its corners are
            // blue.
            var crop = picture.CropImage(300, 50, 40, 20);
            Assert.Equal((40d, 20d), ((double)crop.Size.Width, (double)crop.Size.Height));
            Assert.Equal(SKColors.Blue, Pixel(crop, 0, 0));
            Assert.Equal(SKColors.Blue, Pixel(crop, 39, 19));
        }

        [Fact]
        public void ColoredImageTintsEveryPixel()
        {
            TestApp.Start();
            // Tinting with green at full strength turns pixels from both halves lime.
            var tinted = MiracleUtils.GetColoredImage(Picture(20, 10), UIColor.Green, 1);
            Assert.Equal(20, (double)tinted.Size.Width);
            Assert.Equal(SKColors.Lime, Pixel(tinted, 2, 5));
            Assert.Equal(SKColors.Lime, Pixel(tinted, 18, 5));
        }

        [Fact]
        public void AspectFitAndFillPlaceThePictureByAlignment()
        {
            TestApp.Start();
            var picture = Picture(100, 50);

            // The 100 by 50 picture is fitted into 100 by 100, so the leftover space is vertical.
            // Left puts it at the top (rows 0-49), Center in the middle (25-74), and Right at the
            // bottom (50-99). Other rows are transparent.
            var top = MiracleUtils.GetAspectFitScaledImage(picture, 100, 100, Alignment.Left);
            var middle = MiracleUtils.GetAspectFitScaledImage(picture, 100, 100, Alignment.Center);
            var bottom = MiracleUtils.GetAspectFitScaledImage(picture, 100, 100, Alignment.Right);
            Assert.Equal((100d, 100d), ((double)middle.Size.Width, (double)middle.Size.Height));
            Assert.Equal(SKColors.Red, Pixel(top, 10, 5));
            Assert.Equal(0, Pixel(top, 10, 60).Alpha);
            Assert.Equal(0, Pixel(middle, 10, 10).Alpha);
            Assert.Equal(SKColors.Red, Pixel(middle, 10, 50));
            Assert.Equal(0, Pixel(middle, 10, 90).Alpha);
            Assert.Equal(0, Pixel(bottom, 10, 40).Alpha);
            Assert.Equal(SKColors.Blue, Pixel(bottom, 90, 95));

            // To fill 50 by 50, the picture is scaled to 100 by 50 and cropped horizontally. Left
            // keeps x 0-49 (all red), Center keeps x 25-74, and Right keeps x 50-99 (all blue).
            var left = MiracleUtils.GetAspectFillScaledImage(picture, 50, 50, Alignment.Left);
            var center = MiracleUtils.GetAspectFillScaledImage(picture, 50, 50, Alignment.Center);
            var right = MiracleUtils.GetAspectFillScaledImage(picture, 50, 50, Alignment.Right);
            Assert.Equal((50d, 50d), ((double)center.Size.Width, (double)center.Size.Height));
            Assert.Equal(SKColors.Red, Pixel(left, 45, 25));
            // In the centred crop, x 20 maps to source x 45 (red) and x 30 to source x 55 (blue).
            Assert.Equal(SKColors.Red, Pixel(center, 20, 25));
            Assert.Equal(SKColors.Blue, Pixel(center, 30, 25));
            Assert.Equal(SKColors.Blue, Pixel(right, 5, 25));
        }

        [Fact]
        public void ResolveImageAddsTheSuffixOfTheScreen()
        {
            // The suffix follows the given screen size. For phone sizes, swapping width and height
            // gives the same name. For the tablet sizes, the orientation picks Portrait or
            // Landscape.
            Assert.Equal("bg@2x~iphone.png", MiracleUtils.ResolveImage("bg", 320, 480));
            Assert.Equal("bg-568h@2x~iphone.png", MiracleUtils.ResolveImage("bg", 640, 1136));
            Assert.Equal("bg-568h@2x~iphone.png", MiracleUtils.ResolveImage("bg", 1136, 640));
            Assert.Equal("bg@2x~iphone.png", MiracleUtils.ResolveImage("bg", 960, 640));
            Assert.Equal("bg-Portrait@2x~ipad.png", MiracleUtils.ResolveImage("bg", 768, 1024));
            Assert.Equal("bg-Landscape@2x~ipad.png", MiracleUtils.ResolveImage("bg", 1024, 768));
            Assert.Equal("bg-Landscape@2x~ipad.png", MiracleUtils.ResolveImage("bg", 1200, 700));
            Assert.Equal("bg-Portrait@2x~ipad.png", MiracleUtils.ResolveImage("bg", 700, 1200));
        }

        [Fact]
        public void ImagePathAndHandlerFollowTheSourceKind()
        {
            var file = new FileImageSource { File = "icon.png" };
            var uri = new UriImageSource { Uri = new System.Uri("http://127.0.0.1/icon.png") };
            // A file source yields its file name and a URI source its full URI text. Each kind
            // maps to its own Forms handler.
            Assert.Equal("icon.png", MiracleUtils.GetImagePath(file));
            Assert.Equal("http://127.0.0.1/icon.png", MiracleUtils.GetImagePath(uri));
            Assert.IsType<FileImageSourceHandler>(MiracleUtils.GetHandler(file));
            Assert.IsType<ImageLoaderSourceHandler>(MiracleUtils.GetHandler(uri));
            Assert.IsType<StreamImagesourceHandler>(MiracleUtils.GetHandler(new StreamImageSource()));
        }
    
        /// <summary>
        /// Empties the shared photo library and resets authorization to NotDetermined, so each test
        /// sees its own access request. The grants flag decides how that request is answered.
        /// </summary>
        static PHPhotoLibrary EmptyLibrary(bool grants)
        {
            var library = PHPhotoLibrary.SharedPhotoLibrary;
            library.Albums.Clear();
            library.Assets.Clear();
            PHPhotoLibrary.AuthorizationStatus = PHAuthorizationStatus.NotDetermined;
            PHPhotoLibrary.UserGrantsAccess = grants;
            return library;
        }

        [Fact]
        public void GallerySavesIntoTheAppAlbumAskingFirstAndCreatingItOnce()
        {
            TestApp.Start();
            var library = EmptyLibrary(true);
            var gallery = Resolver.Resolve<ISaveGallery>();
            var path = TestApp.WritePng(System.IO.Path.Combine(TestApp.Documents, "g.png"), 40, 30);

            // The first save must ask for access and end Authorized, with one asset stored.
            var saved = gallery.SaveImage(path);
            TestApp.DrainUntil(() => saved.IsCompleted);
            Assert.True(saved.Result && library.Assets.Count == 1);
            Assert.Equal(PHAuthorizationStatus.Authorized, PHPhotoLibrary.AuthorizationStatus);
            // The second save must reuse the album, leaving exactly one album, titled "BraraTor",
            // that holds both assets.
            gallery.SaveImage(path).Wait();
            TestApp.DrainUntil(() => library.Assets.Count == 2);

            var album = Assert.Single(library.Albums);
            Assert.Equal("BraraTor", album.LocalizedTitle);
            Assert.Equal(2, (int)PHAsset.FetchAssets(album, null).Count);
            // The stored asset keeps the picture's 40-pixel width.
            Assert.Equal(40, (int)library.Assets[0].PixelWidth);
        }

        [Fact]
        public void GallerySavesNothingWhenAccessIsDenied()
        {
            TestApp.Start();
            var library = EmptyLibrary(false);
            var path = TestApp.WritePng(System.IO.Path.Combine(TestApp.Documents, "g.png"), 40, 30);

            // When access is refused, the save completes false, the status becomes Denied, and
            // neither an album nor an asset is created.
            var saved = Resolver.Resolve<ISaveGallery>().SaveImage(path);
            TestApp.DrainUntil(() => saved.IsCompleted);
            Assert.False(saved.Result);
            Assert.Equal(PHAuthorizationStatus.Denied, PHPhotoLibrary.AuthorizationStatus);
            Assert.Empty(library.Albums);
            Assert.Empty(library.Assets);
        }
    }
}
