// Stand-in for SignaturePad2.SignaturePadView (Xamarin SignaturePad, iOS): keeps strokes and draws them into a UIImage.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using UIKit;

namespace SignaturePad2
{
    public partial class SignaturePadView : UIView
    {
        readonly List<CGPoint[]> strokes = new List<CGPoint[]>();

        public SignaturePadView()
        {
            Caption = new UILabel { Text = "" };
            SignaturePrompt = new UILabel { Text = "X" };
            ClearLabel = new UIButton();
            ClearLabel.SetTitle("Clear", UIControlState.Normal);
            ClearLabel.TouchUpInside += (s, e) => Clear();
            SignatureLine = new UIView { BackgroundColor = UIColor.Gray };
            StrokeColor = UIColor.Black;
            StrokeWidth = 2f;
            AddSubviews(SignatureLine, Caption, SignaturePrompt, ClearLabel);
        }

        public UILabel Caption { get; private set; }
        public UILabel SignaturePrompt { get; private set; }
        public UIButton ClearLabel { get; private set; }
        public UIView SignatureLine { get; private set; }
        public UIColor StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
        public UIColor FillColor { get; set; }

        public UIColor SignatureLineColor
        {
            get { return SignatureLine.BackgroundColor; }
            set { SignatureLine.BackgroundColor = value; }
        }

        public override void LayoutSubviews()
        {
            nfloat w = Bounds.Width, h = Bounds.Height;
            ClearLabel.Frame = new CGRect(w - 60, 10, 50, 20);
            Caption.Frame = new CGRect(10, h - 30, w - 20, 20);
            SignatureLine.Frame = new CGRect(10, h - 35, w - 20, 1);
            SignaturePrompt.Frame = new CGRect(10, h - 60, 20, 20);
        }

        public bool IsBlank => strokes.Count == 0;

        // Every stroke's points, strokes separated by CGPoint.Empty.
        public CGPoint[] Points
        {
            get
            {
                var all = new List<CGPoint>();
                foreach (var stroke in strokes)
                {
                    if (all.Count > 0) all.Add(CGPoint.Empty);
                    all.AddRange(stroke);
                }
                return all.ToArray();
            }
        }

        // Stand-in input: a finger stroke through these points (in the view's coordinates).
        public void AddStroke(params CGPoint[] points)
        {
            if (points.Length == 0) return;
            strokes.Add(points);
        }

        public void Clear()
        {
            strokes.Clear();
        }

        public void LoadPoints(CGPoint[] points)
        {
            if (points == null || points.Length == 0) return;
            var stroke = new List<CGPoint>();
            foreach (var p in points.Append(CGPoint.Empty))
            {
                if (p != CGPoint.Empty) { stroke.Add(p); continue; }
                if (stroke.Count > 0) strokes.Add(stroke.ToArray());
                stroke.Clear();
            }
        }

        CGRect SignatureBounds
        {
            get
            {
                var all = strokes.SelectMany(s => s).ToArray();
                if (all.Length == 0) return CGRect.Empty;
                nfloat half = StrokeWidth / 2f;
                nfloat x = all.Min(p => p.X) - half, y = all.Min(p => p.Y) - half;
                return new CGRect(x, y, all.Max(p => p.X) + half - x, all.Max(p => p.Y) + half - y);
            }
        }

        public UIImage GetImage(bool shouldCrop = true, bool keepAspectRatio = true)
        {
            return GetImage(shouldCrop ? SignatureBounds.Size : Bounds.Size, shouldCrop, keepAspectRatio);
        }

        // Draws the strokes, from the signature's bounds (crop) or the view's, scaled into an image of the given size.
        public UIImage GetImage(CGSize size, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var source = shouldCrop ? SignatureBounds : Bounds;
            if (size.Width <= 0 || size.Height <= 0 || source.Width <= 0 || source.Height <= 0) return null;
            nfloat sx = size.Width / source.Width, sy = size.Height / source.Height;
            if (keepAspectRatio) sx = sy = (nfloat)Math.Min((double)sx, (double)sy);

            UIGraphics.BeginImageContext(size);
            var context = UIGraphics.GetCurrentContext();
            if (FillColor != null)
            {
                context.SetFillColor(FillColor.CGColor);
                context.FillRect(new CGRect(0, 0, size.Width, size.Height));
            }
            context.ScaleCTM(sx, sy);
            context.TranslateCTM(-source.X, -source.Y);
            context.SetStrokeColor(StrokeColor.CGColor);
            context.SetLineWidth(StrokeWidth);
            context.SetLineCap(CGLineCap.Round);
            context.SetLineJoin(CGLineJoin.Round);
            foreach (var stroke in strokes)
            {
                // Points are joined by straight segments; the SignaturePad library smooths a
                // stroke's points into curves before drawing.
                context.AddLines(stroke.Length == 1 ? new[] { stroke[0], stroke[0] } : stroke);
                context.StrokePath();
            }
            var image = UIGraphics.GetImageFromCurrentImageContext();
            UIGraphics.EndImageContext();
            return image;
        }
    }
}
