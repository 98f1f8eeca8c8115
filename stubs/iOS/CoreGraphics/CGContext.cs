// Stand-in for CoreGraphics.CGContext (Xamarin.iOS): Quartz drawing on a SkiaSharp canvas.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace CoreGraphics
{
    public enum CGBlendMode { Normal = 0, SourceAtop = 20 }

    public enum CGInterpolationQuality { Default, None, Low, High, Medium }

    public enum CGLineCap { Butt, Round, Square }

    public enum CGLineJoin { Miter, Round, Bevel }

    public partial class CGContext : IDisposable
    {
        struct State
        {
            public SKColor Fill, Stroke;
            public float Alpha, LineWidth;
            public SKBlendMode Blend;
            public CGLineCap Cap;
            public CGLineJoin Join;
        }

        internal readonly SKBitmap bitmap;
        internal readonly SKCanvas canvas;
        internal readonly nfloat scale;
        State state = new State { Fill = SKColors.Black, Stroke = SKColors.Black, Alpha = 1, LineWidth = 1, Blend = SKBlendMode.SrcOver };
        readonly Stack<State> saved = new Stack<State>();
        SKPath path = new SKPath();

        // A bitmap context with UIKit's top-left origin, in points of the given scale.
        internal CGContext(SKBitmap bitmap, nfloat scale)
        {
            this.bitmap = bitmap;
            this.scale = scale;
            canvas = new SKCanvas(bitmap);
            canvas.Scale((float)scale);
        }

        public CGInterpolationQuality InterpolationQuality { get; set; }

        /// <summary>
        /// Default, Low, Medium and High all get the same linear, mipmapped sampling here, and only
        /// None differs, whereas Quartz treats these quality levels differently.
        /// </summary>
        internal SKSamplingOptions Sampling =>
            InterpolationQuality == CGInterpolationQuality.None ? new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);

        public void SaveState()
        {
            canvas.Save();
            saved.Push(state);
        }

        public void RestoreState()
        {
            canvas.Restore();
            state = saved.Pop();
        }

        public void TranslateCTM(nfloat tx, nfloat ty) => canvas.Translate((float)tx, (float)ty);

        public void ScaleCTM(nfloat sx, nfloat sy) => canvas.Scale((float)sx, (float)sy);

        public void RotateCTM(nfloat angle) => canvas.RotateRadians((float)angle);

        /// <summary>
        /// Only SourceAtop is honoured; every other mode draws as plain source-over, while Quartz
        /// supports the full range of blend modes.
        /// </summary>
        public void SetBlendMode(CGBlendMode mode) => state.Blend = mode == CGBlendMode.SourceAtop ? SKBlendMode.SrcATop : SKBlendMode.SrcOver;

        public void SetAlpha(nfloat alpha) => state.Alpha = (float)alpha;

        public void SetFillColor(CGColor color) => state.Fill = color.ToSKColor();

        public void SetStrokeColor(CGColor color) => state.Stroke = color.ToSKColor();

        public void SetLineWidth(nfloat w) => state.LineWidth = (float)w;

        public void SetLineCap(CGLineCap cap) => state.Cap = cap;

        public void SetLineJoin(CGLineJoin join) => state.Join = join;

        public void ClipToRect(CGRect rect) => canvas.ClipRect(ToSK(rect));

        public void FillRect(CGRect rect)
        {
            using (var paint = Paint(state.Fill, SKPaintStyle.Fill))
                canvas.DrawRect(ToSK(rect), paint);
        }

        public void StrokeRect(CGRect rect)
        {
            using (var paint = Paint(state.Stroke, SKPaintStyle.Stroke))
                canvas.DrawRect(ToSK(rect), paint);
        }

        // Adds a subpath: a move to the first point, lines to the rest.
        public void AddLines(CGPoint[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                var p = new SKPoint((float)points[i].X, (float)points[i].Y);
                if (i == 0) path.MoveTo(p); else path.LineTo(p);
            }
        }

        public void StrokePath()
        {
            using (var paint = Paint(state.Stroke, SKPaintStyle.Stroke))
                canvas.DrawPath(path, paint);
            path.Dispose();
            path = new SKPath();
        }

        // Quartz draws the image with its first row at the bottom of rect: upright under a flipped CTM.
        public void DrawImage(CGRect rect, CGImage image)
        {
            canvas.Save();
            canvas.Translate(0, (float)(rect.Y * 2 + rect.Height));
            canvas.Scale(1, -1);
            using (var paint = Paint(SKColors.Black, SKPaintStyle.Fill))
                canvas.DrawBitmap(image.Bitmap, ToSK(rect), Sampling, paint);
            canvas.Restore();
        }

        SKPaint Paint(SKColor color, SKPaintStyle style) => new SKPaint
        {
            Color = color.WithAlpha((byte)Math.Round(color.Alpha * state.Alpha)),
            BlendMode = state.Blend,
            Style = style,
            StrokeWidth = state.LineWidth,
            StrokeCap = (SKStrokeCap)(int)state.Cap,
            StrokeJoin = (SKStrokeJoin)(int)state.Join,
            IsAntialias = true,
        };

        internal static SKRect ToSK(CGRect r) => SKRect.Create((float)r.X, (float)r.Y, (float)r.Width, (float)r.Height);

        // Like releasing the native handle: the context stays usable by whoever made it.
        public void Dispose() { }
    }
}
