// BraraTor shared core: the Miracle controls built on the stock Xamarin.Forms ones, and their helpers.
using System;
using System.Collections.Generic;
using BraraTor.UI.Utils;
using Xamarin.Forms;

namespace BraraTor.UI.Controls
{
    static class Bindable
    {
        /// <summary>
        /// Shorthand over BindableProperty.Create that takes the owner and value types as type
        /// arguments and passes the optional callback on as propertyChanged.
        /// </summary>
        public static BindableProperty Create<TOwner, T>(string name, object defaultValue = null,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
        {
            return BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, propertyChanged: changed);
        }
    }

    public static class ControlExtensions
    {
        // Empties a list; an array's items are cleared; null is left alone.
        public static void RemoveAll<T>(this ICollection<T> items)
        {
            // Calling ICollection<T>.Clear on an array throws NotSupportedException, so an array's
            // items are reset to their default values instead and its length stays the same.
            var array = items as T[];
            if (array != null)
                Array.Clear(array, 0, array.Length);
            else if (items != null)
                items.Clear();
        }

        // The unset date of the date pickers.
        public static bool IsMinDate(this DateTime date)
        {
            // Only the date part is compared, so any time of day on DateTime.MinValue's day counts
            // as unset.
            return date.Date == DateTime.MinValue;
        }
    }

    public class MiracleButton : Button
    {
        public TextAlignment XAlign { get; set; } = TextAlignment.Center;
        public TextAlignment YAlign { get; set; } = TextAlignment.Center;
        public ImageSource BackgroundImageSource { get; set; }

        public event EventHandler PerfomClickEvent;

        // Taps the button from code: the renderer sends the native touch, which raises Clicked.
        public void PerformClick()
        {
            // The event is only raised here, so the call does nothing when no handler is
            // subscribed.
            PerfomClickEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MiracleImage : Image
    {
        /// <summary>
        /// Each change rebuilds Source from the path through ImageUtils.GetImageSource, and a null
        /// or empty path clears Source; a Source set directly is overwritten on the next FilePath
        /// change.
        /// </summary>
        public static readonly BindableProperty FilePathProperty = Bindable.Create<MiracleImage, string>(nameof(FilePath), null,
            (b, o, n) => ((Image)b).Source = string.IsNullOrEmpty((string)n) ? null : ImageUtils.GetImageSource((string)n));

        // A file of the app's container shown by the image.
        public string FilePath { get { return (string)GetValue(FilePathProperty); } set { SetValue(FilePathProperty, value); } }
        public bool IsClickable { get; set; }
    }

    public class MiracleLabel : Label
    {
        // Space above and below the text, split in half.
        public float Padding { get; set; }
    }

    public class MiracleListView : ListView
    {
    }

    public class MiracleViewCell : ViewCell
    {
    }

    public class MiracleSwitch : Switch
    {
        /// <summary>
        /// Color.Default stands for no tint chosen.
        /// </summary>
        public Color OnColorTint { get; set; } = Color.Default;
        public Color OffColorTint { get; set; } = Color.Default;
    }

    public class MiracleEditor : Editor
    {
        /// <summary>
        /// These four properties are bindable, while MaximumHeight and IsEditable are plain
        /// properties that raise no change notification.
        /// </summary>
        public static readonly BindableProperty FontProperty = Bindable.Create<MiracleEditor, Font>(nameof(Font), Font.Default);
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            Bindable.Create<MiracleEditor, TextAlignment>(nameof(HorizontalTextAlignment), TextAlignment.Start);
        public static readonly BindableProperty PlaceholderProperty = Bindable.Create<MiracleEditor, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderTextColorProperty =
            Bindable.Create<MiracleEditor, Color>(nameof(PlaceholderTextColor), Color.Default);

        public Font Font { get { return (Font)GetValue(FontProperty); } set { SetValue(FontProperty, value); } }
        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }
        public string Placeholder { get { return (string)GetValue(PlaceholderProperty); } set { SetValue(PlaceholderProperty, value); } }
        public Color PlaceholderTextColor { get { return (Color)GetValue(PlaceholderTextColorProperty); } set { SetValue(PlaceholderTextColorProperty, value); } }

        // The editor grows with its text up to this height (-1: no limit, no scrolling).
        public double MaximumHeight { get; set; } = -1;
        public bool IsEditable { get; set; } = true;
    }

    public class MiracleDatePicker : DatePicker
    {
        // A date set from code; null leaves the picker unset (DateTime.MinValue, shown empty).
        public static readonly BindableProperty CustomDateProperty = Bindable.Create<MiracleDatePicker, DateTime?>(nameof(CustomDate), null,
            (b, o, n) => ((DatePicker)b).Date = (DateTime?)n ?? DateTime.MinValue);
        // The picked date, null while unset.
        public static readonly BindableProperty ValueProperty = Bindable.Create<MiracleDatePicker, DateTime?>(nameof(Value));

        public MiracleDatePicker()
        {
            // MinimumDate is lowered first because DatePicker clamps Date to MinimumDate and its
            // default minimum lies later than DateTime.MinValue.
            MinimumDate = DateTime.MinValue;
            Date = DateTime.MinValue;
        }

        public DateTime? CustomDate { get { return (DateTime?)GetValue(CustomDateProperty); } set { SetValue(CustomDateProperty, value); } }
        public DateTime? Value { get { return (DateTime?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public Font Font { get; set; } = Font.Default;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every change of Date, whether from CustomDate or the native picker, refreshes Value.
            // For example, CustomDate null sets Date to MinValue, which makes Value null, while
            // any other date passes through with its time. Setting CustomDate to null when Date is
            // already MinValue changes nothing.
            if (propertyName == DateProperty.PropertyName)
                Value = Date.IsMinDate() ? (DateTime?)null : Date;
        }
    }

    public class MiracleTimePicker : TimePicker
    {
        /// <summary>
        /// The bindable name is "CustomTime" while the CLR property is Time, which hides
        /// TimePicker.Time. A null value leaves the base Time unchanged, so the native time keeps
        /// its last value while Time reads null.
        /// </summary>
        public static readonly BindableProperty CustomTimeProperty = Bindable.Create<MiracleTimePicker, TimeSpan?>("CustomTime", null,
            (b, o, n) => { if (n != null) ((TimePicker)b).Time = (TimeSpan)n; });

        // The picked time, null while unset (shown empty).
        public new TimeSpan? Time { get { return (TimeSpan?)GetValue(CustomTimeProperty); } set { SetValue(CustomTimeProperty, value); } }
        public Font Font { get; set; } = Font.Default;
    }
}
