// Stand-in for UIKit.UIGraphics (Xamarin.iOS): a per-thread stack of bitmap contexts on SkiaSharp, top-left origin as UIKit.
using System;
using System.Collections.Generic;
using CoreGraphics;
using SkiaSharp;

namespace UIKit
{
    public static partial class UIGraphics
    {
        [ThreadStatic]
        static Stack<CGContext> contexts;

        static Stack<CGContext> Contexts => contexts ?? (contexts = new Stack<CGContext>());

        public static void BeginImageContext(CGSize size) => BeginImageContextWithOptions(size, false, 1);

        // Scale 0 is the screen's. An empty size gives no context, as on iOS (drawing then does nothing).
        public static void BeginImageContextWithOptions(CGSize size, bool opaque, nfloat scale)
        {
            if (scale == 0)
                scale = UIScreen.MainScreen.Scale;
            int w = (int)Math.Ceiling((double)(size.Width * scale)), h = (int)Math.Ceiling((double)(size.Height * scale));
            if (w <= 0 || h <= 0)
            {
                Contexts.Push(null);
                return;
            }
            var bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
            bitmap.Erase(opaque ? SKColors.Black : SKColors.Transparent);
            Contexts.Push(new CGContext(bitmap, scale));
        }

        public static CGContext GetCurrentContext() => Contexts.Count > 0 ? Contexts.Peek() : null;

        public static UIImage GetImageFromCurrentImageContext()
        {
            var context = GetCurrentContext();
            if (context == null)
                return null;
            context.canvas.Flush();
            return UIImage.FromImage(new CGImage(context.bitmap.Copy()), context.scale, UIImageOrientation.Up);
        }

        public static void EndImageContext()
        {
            if (Contexts.Count > 0)
                Contexts.Pop()?.canvas.Dispose();
        }
    }

    public partial class NSStringDrawingContext : Foundation.NSObject
    {
    }
}
