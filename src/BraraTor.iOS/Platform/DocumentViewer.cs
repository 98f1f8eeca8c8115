/*
 * Opens a stored file in the system Quick Look preview, presented over the key window's root view
 * controller. OpenFile resolves the path through FileSystem_iOS and hands its URL to a
 * PreviewDataSource, which serves it as the sole PreviewItem under a fixed title. Any exception
 * while building or presenting the preview becomes an alert.
 */
using System;
using BraraTor.Data;
using BraraTor.Platform;
using BraraTor.Logging;
using Foundation;
using QuickLook;
using UIKit;
using BraraTor.iOS.Data;
using BraraTor.iOS.UI.Support;

namespace BraraTor.iOS.Platform
{
	public class DocumentViewer_iOS : IDocumentViewer
	{

		const string TAG = "DocumentViewer_iOS";
		Logger log = Logger.GetInstance(TAG);

		public DocumentViewer_iOS()
		{
		}

		public void OpenFile(string fileName)
		{
			FileSystem_iOS fileSystem = new FileSystem_iOS();
			string filePath = fileSystem.GetFilePath(fileName, true, true);
			var url = NSUrl.FromFilename(filePath);

			// A missing file returns silently, with no alert and no log entry.
			if (System.IO.File.Exists(filePath))
			{
				try
				{
					QLPreviewController previewController = new QLPreviewController();
					previewController.DataSource = new PreviewDataSource(url);
					UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(previewController, true, null);

				}
				catch (Exception)
				{
					MiracleUtils.ShowAlert("Opening document", "It seems like there was a problem in opening the file");
				}
			}
		}

		class PreviewItem : QLPreviewItem
		{
			public string Title { get; set; }
			public NSUrl Url { get; set; }

			public override NSUrl ItemUrl
			{
				get { return Url; }
			}

			public override string ItemTitle
			{
				get { return Title; }
			}
		}

		class PreviewDataSource : QLPreviewControllerDataSource
		{

			private NSUrl _url;

			public PreviewDataSource(NSUrl url)
			{
				_url = url;
			}

			/// <summary>
			/// The preview always holds one item, so GetPreviewItem ignores the index it is given.
			/// </summary>
			public override nint PreviewItemCount(QLPreviewController controller)
			{
				return 1;
			}

			public override IQLPreviewItem GetPreviewItem(QLPreviewController controller, nint index)
			{
				return new PreviewItem
				{
					Title = "Viewing File",
					Url = _url
				};

			}

		}
	}
}
