// Stand-in for Photos (Xamarin.iOS): an in-memory photo library of albums and assets, with authorization.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Foundation;
using SkiaSharp;
using UIKit;

namespace Photos
{
    public enum PHAuthorizationStatus { NotDetermined, Restricted, Denied, Authorized }
    public enum PHAssetCollectionType { Album = 1, SmartAlbum = 2, Moment = 3 }
    public enum PHAssetCollectionSubtype { AlbumRegular = 2, Any = int.MaxValue }

    public partial class PHPhotoLibrary : NSObject
    {
        public static PHPhotoLibrary SharedPhotoLibrary { get; } = new PHPhotoLibrary();

        // Stand-in: settable so a test can start over; NotDetermined until asked.
        public static PHAuthorizationStatus AuthorizationStatus { get; set; }

        // Stand-in setting: the person's answer when asked for access.
        public static bool UserGrantsAccess { get; set; } = true;

        // Stand-in: the library's content.
        public readonly List<PHAssetCollection> Albums = new List<PHAssetCollection>();
        public readonly List<PHAsset> Assets = new List<PHAsset>();
        internal readonly List<Action> pending = new List<Action>();

        public static void RequestAuthorization(Action<PHAuthorizationStatus> handler)
        {
            if (AuthorizationStatus == PHAuthorizationStatus.NotDetermined)
                AuthorizationStatus = UserGrantsAccess ? PHAuthorizationStatus.Authorized : PHAuthorizationStatus.Denied;
            // The handler runs synchronously, before RequestAuthorization returns; Photos calls it
            // later on an arbitrary queue.
            handler(AuthorizationStatus);
        }

        public static Task<PHAuthorizationStatus> RequestAuthorizationAsync()
        {
            var tcs = new TaskCompletionSource<PHAuthorizationStatus>();
            RequestAuthorization(s => tcs.SetResult(s));
            return tcs.Task;
        }

        // The change requests made in changeHandler take effect together, then completionHandler runs.
        public void PerformChanges(Action changeHandler, Action<bool, NSError> completionHandler)
        {
            if (AuthorizationStatus != PHAuthorizationStatus.Authorized)
            {
                completionHandler(false, new NSError(new NSString("PHPhotosErrorDomain"), 3311, null));
                return;
            }
            // changeHandler, the queued changes and completionHandler all run synchronously on the
            // calling thread; Photos performs changes asynchronously and calls completionHandler
            // on an arbitrary queue.
            pending.Clear();
            changeHandler();
            foreach (var change in pending)
                change();
            pending.Clear();
            completionHandler(true, null);
        }

        internal static string NewIdentifier(string kind) => Guid.NewGuid().ToString().ToUpperInvariant() + "/L0/" + kind;
    }

    public partial class PHObject : NSObject
    {
        public string LocalIdentifier { get; internal set; }
    }

    public partial class PHObjectPlaceholder : PHObject
    {
    }

    public partial class PHFetchOptions : NSObject
    {
        public NSPredicate Predicate { get; set; }
    }

    public partial class PHFetchResult : NSObject
    {
        readonly List<PHObject> items;
        internal PHFetchResult(List<PHObject> items) { this.items = items; }

        public nint Count => items.Count;
        public NSObject firstObject => items.Count > 0 ? items[0] : null;
        public NSObject this[nint index] => items[(int)index];
    }

    public partial class PHAsset : PHObject
    {
        internal PHAsset() { }

        public nuint PixelWidth { get; internal set; }
        public nuint PixelHeight { get; internal set; }
        public byte[] ImageData { get; internal set; } // stand-in: the saved image, PNG

        /// <summary>
        /// options are ignored in this stub, so no predicate or sort order applies and every asset
        /// is returned in the order it was added; Photos applies the options.
        /// </summary>
        public static PHFetchResult FetchAssets(PHAssetCollection assetCollection, PHFetchOptions options) =>
            new PHFetchResult(assetCollection.assets.ConvertAll(a => (PHObject)a));
    }

    public partial class PHAssetCollection : PHObject
    {
        internal PHAssetCollection(string title)
        {
            LocalizedTitle = title;
            LocalIdentifier = PHPhotoLibrary.NewIdentifier("040");
        }

        internal readonly List<PHAsset> assets = new List<PHAsset>();

        public string LocalizedTitle { get; }

        // The library holds user albums only.
        public static PHFetchResult FetchAssetCollections(PHAssetCollectionType type, PHAssetCollectionSubtype subtype, PHFetchOptions options) =>
            Fetch(c => type == PHAssetCollectionType.Album
                && (subtype == PHAssetCollectionSubtype.Any || subtype == PHAssetCollectionSubtype.AlbumRegular)
                && Matches(c, options?.Predicate));

        public static PHFetchResult FetchAssetCollections(string[] identifiers, PHFetchOptions options) =>
            Fetch(c => Array.IndexOf(identifiers, c.LocalIdentifier) >= 0 && Matches(c, options?.Predicate));

        static PHFetchResult Fetch(Predicate<PHAssetCollection> match) =>
            new PHFetchResult(PHPhotoLibrary.SharedPhotoLibrary.Albums.FindAll(match).ConvertAll(c => (PHObject)c));

        // Reads "title = %@" / "title == %@" with its argument.
        static bool Matches(PHAssetCollection c, NSPredicate predicate)
        {
            if (predicate == null)
                return true;
            // Only a title key is understood, and any other key throws NotSupportedException;
            // Photos also evaluates other collection keys it supports.
            string key = predicate.PredicateFormat.Split('=')[0].Trim();
            if (key != "title" && key != "localizedTitle")
                throw new NotSupportedException(predicate.PredicateFormat);
            return c.LocalizedTitle == predicate.Arguments[0].ToString();
        }
    }

    public partial class PHAssetCollectionChangeRequest : NSObject
    {
        PHAssetCollection collection;

        public PHObjectPlaceholder PlaceholderForCreatedAssetCollection { get; private set; }

        public static PHAssetCollectionChangeRequest CreateAssetCollection(string title)
        {
            var album = new PHAssetCollection(title);
            var library = PHPhotoLibrary.SharedPhotoLibrary;
            library.pending.Add(() => library.Albums.Add(album));
            return new PHAssetCollectionChangeRequest
            {
                collection = album,
                PlaceholderForCreatedAssetCollection = new PHObjectPlaceholder { LocalIdentifier = album.LocalIdentifier }
            };
        }

        public static PHAssetCollectionChangeRequest ChangeRequest(PHAssetCollection assetCollection, PHFetchResult assets) =>
            new PHAssetCollectionChangeRequest { collection = assetCollection };

        public void AddAssets(PHObject[] assets)
        {
            var library = PHPhotoLibrary.SharedPhotoLibrary;
            library.pending.Add(() =>
            {
                foreach (var o in assets)
                    collection.assets.Add(library.Assets.Find(a => a.LocalIdentifier == o.LocalIdentifier));
            });
        }
    }

    public partial class PHAssetChangeRequest : NSObject
    {
        public PHObjectPlaceholder PlaceholderForCreatedAsset { get; private set; }

        public static PHAssetChangeRequest FromImage(UIImage image)
        {
            SKBitmap bitmap = image.CGImage.Bitmap;
            var asset = new PHAsset
            {
                LocalIdentifier = PHPhotoLibrary.NewIdentifier("001"),
                PixelWidth = (nuint)bitmap.Width,
                PixelHeight = (nuint)bitmap.Height,
                ImageData = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray()
            };
            var library = PHPhotoLibrary.SharedPhotoLibrary;
            library.pending.Add(() => library.Assets.Add(asset));
            return new PHAssetChangeRequest { PlaceholderForCreatedAsset = new PHObjectPlaceholder { LocalIdentifier = asset.LocalIdentifier } };
        }
    }
}
