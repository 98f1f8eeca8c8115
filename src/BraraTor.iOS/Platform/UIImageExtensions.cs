using UIKit;
using Foundation;
using CoreGraphics;
using System.Drawing;

namespace BraraTor.iOS.Platform
{
	/// <summary>
	/// Sizes are in points, and every result uses an image scale of 1.
	/// </summary>
	public static class UIImageExtensions
	{

		/// <summary>
		/// Reduczione de la Imagen basado en un ratio/escala
		/// Basado en: http://developer.xamarin.com/guides/cross-platform/xamarin-forms/throttling-images-ios/
		/// y en http://stackoverflow.com/questions/4505618/how-resize-uiimage-the-easy-way
		/// Reducción basada en aspect ratio - la imagen es aumentada/reducida en tamaño de acuerdo a un factor
		/// Si usa factores mayores a 1 retorna la misma imagen
		/// </summary>
		/// <returns>The image with aspect ratio.</returns>
		/// <param name="scale">Scale.</param>
		public static UIImage ResizeImageWithAspectRatio(this UIImage imageSource, float scale)
		{

			//Validate scale greater than 1 - return the same image
			if (scale > 1.0f)
				return imageSource;

			// Lanczos scaling with AspectRatio 1 keeps proportions. Scale 0.5 on a 4000×3000
			// CGImage gives about 2000×1500 pixels.
			using (CoreImage.CIContext context = CoreImage.CIContext.Create())
			{
				var inputImage = CoreImage.CIImage.FromCGImage(imageSource.CGImage);

				var transform = new CoreImage.CILanczosScaleTransform
				{
					Scale = scale,
					Image = inputImage,
					AspectRatio = 1.0f
				};

				var transformOutput = transform.OutputImage;
				var image = context.CreateCGImage(transformOutput, transformOutput.Extent);
				// Scale 1 makes points equal pixels. The source orientation is carried over so
				// rotation is kept.
				return UIImage.FromImage(image, 1, imageSource.Orientation);
			}
		}



		public static UIImage ResizeImageWithAspectRatio(this UIImage sourceImage, float maxWidth, float maxHeight)
		{
			CGSize sourceSize = sourceImage.Size;
			// The smaller ratio satisfies both bounds. For a 4000×3000 source and a 1000×1000
			// maximum, min(0.25, 0.333) = 0.25, which gives 1000×750. A factor of exactly 1 still
			// redraws.
			var maxResizeFactor = System.Math.Min((maxWidth / sourceSize.Width), (maxHeight / sourceSize.Height));


			//Validate that maxWidth and maxHeight is greater than original image
			if (maxResizeFactor > 1.0d)
				return sourceImage;



			var width = maxResizeFactor * sourceSize.Width;
			var height = maxResizeFactor * sourceSize.Height;

			UIGraphics.BeginImageContext(new CGSize(width, height));
			sourceImage.Draw(new CGRect(0, 0, width, height));
			var resultImage = UIGraphics.GetImageFromCurrentImageContext();
			UIGraphics.EndImageContext();

			return resultImage;
		}




		/// <summary>
		/// Stretches to the exact size given; the aspect ratio is not kept.
		/// </summary>
		public static UIImage ResizeImage(this UIImage sourceImage, float width, float height)
		{
			UIGraphics.BeginImageContext(new SizeF(width, height));
			sourceImage.Draw(new RectangleF(0, 0, width, height));
			var resultImage = UIGraphics.GetImageFromCurrentImageContext();
			UIGraphics.EndImageContext();

			return resultImage;


		}

		/// <summary>
		/// Recorta la imagen con base en las coordenadas (x,y) y tamaño establecido
		/// http://developer.xamarin.com/recipes/ios/media/images/crop_a_uiimage_to_a_given_size/
		/// </summary>
		/// <param name="sourceImage">Image source.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public static UIImage CropImage(this UIImage sourceImage, int crop_x, int crop_y, int width, int height)
		{
			CGSize sourceSize = sourceImage.Size;
			UIGraphics.BeginImageContext(new SizeF(width, height));
			CGContext ctx = UIGraphics.GetCurrentContext();

			RectangleF clippedRect = new RectangleF(0, 0, width, height);
			ctx.ClipToRect(clippedRect);

			// Shifts the whole image by (-x, -y) so the crop origin lands at 0,0, and the clip
			// keeps width×height. For example, crop (100, 50, 200, 200) draws the source at (-100,
			// -50).
			CGRect drawRect = new CGRect(-crop_x, -crop_y, sourceSize.Width, sourceSize.Height);
			sourceImage.Draw(drawRect);

			var modifiedImage = UIGraphics.GetImageFromCurrentImageContext();

			UIGraphics.EndImageContext();

			return modifiedImage;
		}

	}
}
