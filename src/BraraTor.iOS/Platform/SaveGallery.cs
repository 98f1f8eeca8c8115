/*
 * Saves an image file into a photo album named after AppShellConfig.Settings.Name and reports the
 * outcome through a Task<bool>. SaveImage starts on a pooled thread and, when photo access is not
 * yet granted, requests it on the main thread. It then calls CreateAlbum, which finds the album by
 * title or creates it before SaveImageToAlbum adds the picture. The task ends true on success,
 * false when access is denied, or faulted with the Photos error message. The ALAssetsLibrary
 * helpers below search for or create albums through the older API and raise errors by throwing.
 */
using System;
using BraraTor.Platform;
using Xamarin.Forms;
using AssetsLibrary;
using Foundation;
using UIKit;
using System.Threading.Tasks;
using Photos;
using BraraTor.Config;
using BraraTor.iOS.UI.Support;

namespace BraraTor.iOS.Platform
{
	public class SaveGallery_iOS : ISaveGallery
	{

		/// <summary>
		/// Each read returns a new callback that turns an NSError into a thrown Exception carrying
		/// its localized description.
		/// </summary>
		public Action<NSError> GetNSError
		{
			get
			{
				return (error) =>
					{


						throw new Exception(error.LocalizedDescription);
					};
			}


		}


		public Task<bool> SaveImage(string fileName)
		{



			// Completion comes from Photos callbacks on other threads, not from the Task.Run task,
			// so callers await this source's task.
			var tcs = new TaskCompletionSource<bool>();




			Task.Run(() =>
				{
					try
					{

						// With permission already granted, the work stays on the background
						// thread; otherwise the permission request is awaited on the main thread.
						if (PHPhotoLibrary.AuthorizationStatus == PHAuthorizationStatus.Authorized)
							CreateAlbum(fileName, tcs);

						else
							Device.BeginInvokeOnMainThread(async () =>
								{

									var status = await PHPhotoLibrary.RequestAuthorizationAsync();

									if (status == PHAuthorizationStatus.Authorized)
									{
										CreateAlbum(fileName, tcs);


									}
									else
										tcs.TrySetResult(false);
								});




					}

					catch (Exception Ex)
					{
						tcs.SetException(Ex);
						tcs.TrySetResult(false);
					}
				});



			return tcs.Task;

		}


		private void CreateAlbum(string imageUrl, TaskCompletionSource<bool> tcs)
		{
			PHAssetCollection assetCollection = null;
			PHObjectPlaceholder assetCollectionPlaceholder = null;

			bool albumFound = false;


			var options = new PHFetchOptions();
			// Matches albums whose title equals the configured app name; only the first match is
			// used.
			options.Predicate = NSPredicate.FromFormat("title = %@", NSObject.FromObject(AppShellConfig.Settings.Name));

			PHFetchResult collection = PHAssetCollection.FetchAssetCollections(PHAssetCollectionType.Album,
				PHAssetCollectionSubtype.Any, options);

			if (collection != null && collection.firstObject != null)
			{

				albumFound = true;
				assetCollection = collection.firstObject as PHAssetCollection;
				SaveImageToAlbum(imageUrl, assetCollection, tcs);

			}

			else
			{
				PHPhotoLibrary.SharedPhotoLibrary.PerformChanges(() =>
				{
					var createAlbumRequest = PHAssetCollectionChangeRequest.CreateAssetCollection(AppShellConfig.Settings.Name);
					// The placeholder is kept so that its LocalIdentifier can fetch the real
					// collection once the completion handler reports success.
					assetCollectionPlaceholder = createAlbumRequest.PlaceholderForCreatedAssetCollection;

				}, (success, error) =>
				{

					albumFound = success;

					if (success)
					{

						PHFetchResult collectionFetchResult = PHAssetCollection.FetchAssetCollections(new string[] { assetCollectionPlaceholder.LocalIdentifier }, null);

						assetCollection = collectionFetchResult.firstObject as PHAssetCollection;

						SaveImageToAlbum(imageUrl, assetCollection, tcs);

					}
					else
						tcs.TrySetException(new Exception(error.LocalizedDescription));

				});


			}


		}



		private void SaveImageToAlbum(string imageUrl, PHAssetCollection assetCollection, TaskCompletionSource<bool> tcs)
		{


			PHPhotoLibrary.SharedPhotoLibrary.PerformChanges(() =>
			{

				// The image is loaded from the path that SaveImage received as fileName.
				using (var uiImage = new UIImage(imageUrl))
				{


					var createImageRequest = PHAssetChangeRequest.FromImage(uiImage);

					// The placeholder stands for an asset that exists only once the change block
					// commits, which lets it join the album within the same change.
					var oc = createImageRequest.PlaceholderForCreatedAsset;
					var photosAsset = PHAsset.FetchAssets(assetCollection, null);
					var request = PHAssetCollectionChangeRequest.ChangeRequest(assetCollection, photosAsset);
					request.AddAssets(new PHObject[] { oc });



				}


			}, (success, error) =>
				{
					if (!success)
					{
						tcs.TrySetException(new Exception(error.LocalizedDescription));

					}
					else
						tcs.TrySetResult(true);
				}


		   );
		}


		private void SaveImageToPhoto(string imageUrl)
		{
			using (var assetsLibrary = new ALAssetsLibrary())
			{


				using (var uiImage = new UIImage(imageUrl))
				{
					var alassetGroup = GetAlbum(assetsLibrary, AppShellConfig.Settings.Name);

				}

			}

		}

		private ALAssetsGroup GetAlbum(ALAssetsLibrary assetsLibrary, string albumName)
		{
			ALAssetsGroup alAssetsGroup = null;

			Action<NSError> GetNSError = (error) =>
				{
					throw new Exception(error.LocalizedDescription);
				};

			///first we try to see if album is created

			assetsLibrary.Enumerate(ALAssetsGroupType.Album, ((ALAssetsGroup group, ref bool shouldStop) =>
			{
				// Enumeration stops at the first album whose name matches exactly.
				if (group != null && group.Name.ToString() == albumName)
				{
					alAssetsGroup = group;

					shouldStop = true;
				}
			}),
				GetNSError


			);


			/// if it didn't find it we create one
			if (alAssetsGroup == null)
			{
				assetsLibrary.AddAssetsGroupAlbum(albumName, (assetsGroup) =>
				{
					alAssetsGroup = assetsGroup;

				},
				GetNSError
				);


			}





			return alAssetsGroup;

		}





		private void AddAssetURL(ALAssetsLibrary assetsLibrary, NSUrl assetURL, NSString albumName)
		{

			Action<NSError> nsErrorAction = (error) =>
			{
				throw new Exception(error.LocalizedDescription);
			};




			// Check if album already exist
			Func<ALAssetsGroup, Action<ALAsset>> alAssetFunc = (group) => new Action<ALAsset>((asset) => group.AddAsset(asset));

			assetsLibrary.Enumerate(ALAssetsGroupType.Album, (ALAssetsGroup group, ref bool shouldStop) =>

			{
				if (group != null && group.Name == albumName)
				{

					Console.WriteLine(group.Name);
					shouldStop = false;


					// Resolves the asset behind assetURL and adds it to the matching group.
					assetsLibrary.AssetForUrl(assetURL, alAssetFunc(group), nsErrorAction);

				}
				else
				{
					// Each enumerated group that is not the named album leads to an
					// AddAssetsGroupAlbum call, whose callback adds the asset to the new group.
					assetsLibrary.AddAssetsGroupAlbum(albumName, newGroup => assetsLibrary.AssetForUrl(assetURL, alAssetFunc(newGroup), nsErrorAction), nsErrorAction);
				}
			}, nsErrorAction);
		}
	}
}
