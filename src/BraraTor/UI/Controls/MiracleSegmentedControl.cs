// BraraTor shared core: a row (or rows) of buttons, one per item of ItemsSource, selecting one or several values.
using System.Collections;
using System.Collections.Generic;
using BraraTor.UI.Theme;
using Xamarin.Forms;

namespace BraraTor.UI.Controls
{
    // A ContentView with no content: the renderer draws the buttons; ForceLayout comes from Layout.
    public class MiracleSegmentedControl : ContentView
    {
        public class SegmentItem
        {
            public int Index { get; set; }
            public string Display { get; set; }
            public object Value { get; set; }
        }

        public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<MiracleSegmentedControl, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedValueProperty = Bindable.Create<MiracleSegmentedControl, object>(nameof(SelectedValue));
        public static readonly BindableProperty SelectedValuesProperty = Bindable.Create<MiracleSegmentedControl, List<object>>(nameof(SelectedValues));
        public static readonly BindableProperty ButtonsPerRowProperty = Bindable.Create<MiracleSegmentedControl, int>(nameof(ButtonsPerRow));
        public static readonly BindableProperty TextColorProperty = Bindable.Create<MiracleSegmentedControl, Color>(nameof(TextColor), Color.Black);
        public static readonly BindableProperty FontProperty = Bindable.Create<MiracleSegmentedControl, Font>(nameof(Font), Font.Default);
        public static readonly BindableProperty SelectedColorsProperty = Bindable.Create<MiracleSegmentedControl, List<Color>>(nameof(SelectedColors));
        public static readonly BindableProperty SelectedTextColorsProperty = Bindable.Create<MiracleSegmentedControl, List<Color>>(nameof(SelectedTextColors));

        public MiracleSegmentedControl()
        {
            BackgroundColor = Color.White;
            SelectedColors = new List<Color> { AppTheme.Current.AccentColor };
            SelectedTextColors = new List<Color> { AppTheme.Current.AccentTextColor };
        }

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public object SelectedValue { get { return GetValue(SelectedValueProperty); } set { SetValue(SelectedValueProperty, value); } }
        public List<object> SelectedValues { get { return (List<object>)GetValue(SelectedValuesProperty); } set { SetValue(SelectedValuesProperty, value); } }
        // Buttons in a row before the next row starts; 0: all in one row.
        public int ButtonsPerRow { get { return (int)GetValue(ButtonsPerRowProperty); } set { SetValue(ButtonsPerRowProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public Font Font { get { return (Font)GetValue(FontProperty); } set { SetValue(FontProperty, value); } }
        // Background and text colours of a selected button, by its index (the first for the rest).
        public List<Color> SelectedColors { get { return (List<Color>)GetValue(SelectedColorsProperty); } set { SetValue(SelectedColorsProperty, value); } }
        public List<Color> SelectedTextColors { get { return (List<Color>)GetValue(SelectedTextColorsProperty); } set { SetValue(SelectedTextColorsProperty, value); } }

        public bool MultiSelect { get; set; }
        public bool AutoSelectFirst { get; set; }
        public TextAlignment XAlign { get; set; } = TextAlignment.Center;
        public TextAlignment YAlign { get; set; } = TextAlignment.Center;

        // Fills items with one segment per item of ItemsSource: its text shown, the item itself as value.
        public void GetItems(List<SegmentItem> items)
        {
            items.Clear();
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                if (item != null)
                    items.Add(new SegmentItem { Index = items.Count, Display = item.ToString(), Value = item });
            }
        }
    }
}
