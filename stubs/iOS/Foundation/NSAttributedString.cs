// Stand-in for Foundation.NSAttributedString / NSMutableAttributedString (Xamarin.iOS): text with per-character attributes.
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using UIKit;

namespace Foundation
{
    public enum NSUnderlineStyle
    {
        None = 0, Single = 1,
    }

    public partial class NSAttributedString : NSObject
    {
        internal string text;
        internal List<Dictionary<string, NSObject>> attrs;

        public NSAttributedString() : this("") { }

        public NSAttributedString(string str)
        {
            text = str;
            attrs = str.Select(c => new Dictionary<string, NSObject>()).ToList();
        }

        public NSAttributedString(NSAttributedString other)
        {
            text = other.text;
            attrs = other.attrs.Select(d => new Dictionary<string, NSObject>(d)).ToList();
        }

        public string Value => text;

        public nint Length => text.Length;

        public NSObject GetAttribute(string attribute, nint location, out NSRange effectiveRange)
        {
            int start = (int)location, end = start + 1;
            var value = attrs[start].GetValueOrDefault(attribute);
            while (start > 0 && Equals(attrs[start - 1].GetValueOrDefault(attribute), value)) start--;
            while (end < attrs.Count && Equals(attrs[end].GetValueOrDefault(attribute), value)) end++;
            effectiveRange = new NSRange(start, end - start);
            return value;
        }


        // Measured with the font of the first character (UIKit's NSFont attribute).
        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options, NSStringDrawingContext context)
        {
            var font = attrs.Count > 0 ? attrs[0].GetValueOrDefault("NSFont") as UIFont : null;
            // Sizes come from NSString.Measure's character-count estimate and ignore the options
            // and context, whereas UIKit lays out the real glyphs of every attribute run.
            return new CGRect(CGPoint.Empty, NSString.Measure(text, font, size.Width));
        }

        public override string Description => text;
    }

    public partial class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }

        public NSMutableAttributedString(string str) : base(str) { }

        public NSMutableAttributedString(NSAttributedString other) : base(other) { }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
            for (var i = range.Location; i < range.Location + range.Length; i++)
                attrs[(int)i][attributeName] = value;
        }

        public void RemoveAttribute(string name, NSRange range)
        {
            for (var i = range.Location; i < range.Location + range.Length; i++)
                attrs[(int)i].Remove(name);
        }
    }
}
