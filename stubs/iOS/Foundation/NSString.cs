// Stand-in for Foundation.NSString (Xamarin.iOS), with UIKit's string measuring as an estimate from the font size.
using System;
using CoreGraphics;
using UIKit;

namespace Foundation
{
    [Flags]
    public enum NSStringDrawingOptions
    {
        UsesLineFragmentOrigin = 1,
        UsesFontLeading = 2,
        UsesDeviceMetrics = 8,
        TruncatesLastVisibleLine = 32,
    }

    public partial class NSString : NSObject
    {
        readonly string value;

        public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }

        public nint Length => value.Length;

        public override string Description => value;

        public static implicit operator string(NSString str) => str?.value;

        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);

        public override bool Equals(object obj) => obj is NSString s && s.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public CGSize StringSize(UIFont font, CGSize constrainedToSize, UILineBreakMode lineBreakMode)
        {
            var size = Measure(value, font, constrainedToSize.Width);
            return new CGSize(size.Width, (nfloat)Math.Min((double)size.Height, (double)constrainedToSize.Height));
        }

        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options, UIStringAttributes attributes, NSStringDrawingContext context)
            => new CGRect(CGPoint.Empty, Measure(value, attributes?.Font, size.Width));

        // Plain estimate: a character is half the point size wide, a line 1.2 times the point size high;
        // the text wraps at the given width (iOS's system font is 17 pt).
        internal static CGSize Measure(string text, UIFont font, nfloat width)
        {
            double pt = font == null ? 17 : (double)font.PointSize;
            double charWidth = pt / 2, perLine = Math.Max(1, Math.Floor((double)width / charWidth)), max = 0, lines = 0;
            foreach (var para in string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n'))
            {
                lines += Math.Max(1, Math.Ceiling(para.Length / perLine));
                max = Math.Max(max, Math.Min(para.Length, perLine) * charWidth);
            }
            return new CGSize(Math.Ceiling(max), Math.Ceiling(lines * pt * 1.2));
        }
    }
}
