// BraraTor shared core: the Forms signature pad; the platform renderer hands it the image, points and blankness.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace BraraTor.UI.Controls.Custom.SignaturePad
{
    /// <summary>
    /// The encoding asked of the native pad when GetImage is called; the view passes it on
    /// untouched.
    /// </summary>
    public enum ImageFormatType { Png, Jpeg }

    /// <summary>
    /// One point of a stroke in the pad's coordinates, the unit in which Points reads from and
    /// writes to the native pad.
    /// </summary>
    public struct DrawPoint
    {
        public DrawPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X;
        public float Y;
    }

    public class SignaturePadView : View
    {
        /// <summary>
        /// These are appearance settings for the renderer to apply to its native pad. Strings start
        /// as null, colours as Color.Default and the stroke width as 2.
        /// </summary>
        public static readonly BindableProperty CaptionTextProperty = Create<string>(nameof(CaptionText));
        public static readonly BindableProperty CaptionTextColorProperty = Create<Color>(nameof(CaptionTextColor), Color.Default);
        public static readonly BindableProperty ClearTextProperty = Create<string>(nameof(ClearText));
        public static readonly BindableProperty ClearTextColorProperty = Create<Color>(nameof(ClearTextColor), Color.Default);
        public static readonly BindableProperty PromptTextProperty = Create<string>(nameof(PromptText));
        public static readonly BindableProperty PromptTextColorProperty = Create<Color>(nameof(PromptTextColor), Color.Default);
        public static readonly BindableProperty SignatureLineColorProperty = Create<Color>(nameof(SignatureLineColor), Color.Default);
        public static readonly BindableProperty StrokeColorProperty = Create<Color>(nameof(StrokeColor), Color.Default);
        /// <summary>
        /// The default is written as 2f because Forms rejects a default value whose type is not the
        /// property's type, and a plain 2 would be an int.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty = Create<float>(nameof(StrokeWidth), 2f);

        /// <summary>
        /// Shared registration for every property above, with this class as owner and no change
        /// callbacks; the default goes through as object.
        /// </summary>
        static BindableProperty Create<T>(string name, object defaultValue = null)
        {
            return BindableProperty.Create(name, typeof(T), typeof(SignaturePadView), defaultValue);
        }

        /// <summary>
        /// Hooks into the renderer's native pad, all null until SetInternals runs. The members
        /// below read them on each use, so they follow whichever pad registered last.
        /// </summary>
        Func<ImageFormatType, Stream> getImage;
        Func<IEnumerable<DrawPoint>> getPoints;
        Action<IEnumerable<DrawPoint>> setPoints;
        Func<bool> getIsBlank;

        public string CaptionText { get { return (string)GetValue(CaptionTextProperty); } set { SetValue(CaptionTextProperty, value); } }
        public Color CaptionTextColor { get { return (Color)GetValue(CaptionTextColorProperty); } set { SetValue(CaptionTextColorProperty, value); } }
        public string ClearText { get { return (string)GetValue(ClearTextProperty); } set { SetValue(ClearTextProperty, value); } }
        public Color ClearTextColor { get { return (Color)GetValue(ClearTextColorProperty); } set { SetValue(ClearTextColorProperty, value); } }
        public string PromptText { get { return (string)GetValue(PromptTextProperty); } set { SetValue(PromptTextProperty, value); } }
        public Color PromptTextColor { get { return (Color)GetValue(PromptTextColorProperty); } set { SetValue(PromptTextColorProperty, value); } }
        public Color SignatureLineColor { get { return (Color)GetValue(SignatureLineColorProperty); } set { SetValue(SignatureLineColorProperty, value); } }
        public Color StrokeColor { get { return (Color)GetValue(StrokeColorProperty); } set { SetValue(StrokeColorProperty, value); } }
        public float StrokeWidth { get { return (float)GetValue(StrokeWidthProperty); } set { SetValue(StrokeWidthProperty, value); } }

        // Called by the platform renderer with access to its native pad.
        public void SetInternals(Func<ImageFormatType, Stream> getImage, Func<IEnumerable<DrawPoint>> getPoints,
            Action<IEnumerable<DrawPoint>> setPoints, Func<bool> getIsBlank)
        {
            // Each call replaces all four hooks; passing null for one sends that member back to
            // its behaviour from before the renderer attached.
            this.getImage = getImage;
            this.getPoints = getPoints;
            this.setPoints = setPoints;
            this.getIsBlank = getIsBlank;
        }

        public Stream GetImage(ImageFormatType format)
        {
            // Unlike Points and IsBlank, this has no fallback: called before SetInternals, it
            // throws NullReferenceException.
            return getImage(format);
        }

        public IEnumerable<DrawPoint> Points
        {
            // With no renderer attached yet, the view reports no points rather than failing.
            get { return getPoints == null ? Enumerable.Empty<DrawPoint>() : getPoints(); }
            // Points set before SetInternals are dropped, not kept, so they must be set again once
            // the renderer has attached.
            set { if (setPoints != null) setPoints(value); }
        }

        public bool IsBlank
        {
            // A view with no renderer counts as blank; once a renderer is attached, the native pad
            // decides.
            get { return getIsBlank == null || getIsBlank(); }
        }
    }
}
