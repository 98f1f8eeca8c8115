// Stand-in for AssetsLibrary (Xamarin.iOS): ALAssetsLibrary over the same in-memory library as Photos.
using System;
using Foundation;
using Photos;

namespace AssetsLibrary
{
    [Flags]
    public enum ALAssetsGroupType : uint { Library = 1, Album = 2, Event = 4, Faces = 8, SavedPhotos = 16, PhotoStream = 32, All = 0xFFFFFFFF }

    public delegate void ALAssetsLibraryGroupsEnumerationResultsDelegate(ALAssetsGroup group, ref bool stop);

    public partial class ALAsset : NSObject
    {
        internal PHAsset asset;
    }

    public partial class ALAssetsGroup : NSObject
    {
        internal PHAssetCollection album;

        public NSString Name => new NSString(album.LocalizedTitle);

        public bool AddAsset(ALAsset asset)
        {
            album.assets.Add(asset.asset);
            return true;
        }
    }

    public partial class ALAssetsLibrary : NSObject
    {
        static PHPhotoLibrary Library => PHPhotoLibrary.SharedPhotoLibrary;

        // Each album, then null when done (or until stop is set).
        public void Enumerate(ALAssetsGroupType types, ALAssetsLibraryGroupsEnumerationResultsDelegate enumerationBlock, Action<NSError> failureBlock)
        {
            // This runs synchronously, before Enumerate returns, and only albums are listed
            // whatever other types are asked for; the real ALAssetsLibrary calls enumerationBlock
            // asynchronously. failureBlock is never called here.
            bool stop = false;
            if ((types & ALAssetsGroupType.Album) != 0)
                foreach (var album in Library.Albums.ToArray())
                {
                    enumerationBlock(new ALAssetsGroup { album = album }, ref stop);
                    if (stop)
                        return;
                }
            enumerationBlock(null, ref stop);
        }

        // An album of that name already there gives null.
        public void AddAssetsGroupAlbum(string name, Action<ALAssetsGroup> resultBlock, Action<NSError> failureBlock)
        {
            if (Library.Albums.Exists(a => a.LocalizedTitle == name))
            {
                resultBlock(null);
                return;
            }
            var album = new PHAssetCollection(name);
            Library.Albums.Add(album);
            resultBlock(new ALAssetsGroup { album = album });
        }

        // Asset URLs look like assets-library://asset/asset.PNG?id=<identifier>&ext=PNG; unknown gives null.
        public void AssetForUrl(NSUrl assetUrl, Action<ALAsset> resultBlock, Action<NSError> failureBlock)
        {
            var found = Library.Assets.Find(a => assetUrl.AbsoluteString.Contains("id=" + a.LocalIdentifier.Split('/')[0]));
            resultBlock(found == null ? null : new ALAsset { asset = found });
        }
    }
}
