// Stand-in for XLabs.Forms.Controls CheckBox and Separator (XLabs.Forms 2.x): the Forms views only.
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public partial class CheckBox : View
    {
        /// <summary>
        /// Checked here has the default binding mode, no change callback and no CheckedChanged
        /// event; in XLabs it binds two-way and raises CheckedChanged.
        /// </summary>
        public static readonly BindableProperty
            CheckedProperty = BindableProperty.Create("Checked", typeof(bool), typeof(CheckBox), false),
            CheckedTextProperty = BindableProperty.Create("CheckedText", typeof(string), typeof(CheckBox), ""),
            UncheckedTextProperty = BindableProperty.Create("UncheckedText", typeof(string), typeof(CheckBox), ""),
            DefaultTextProperty = BindableProperty.Create("DefaultText", typeof(string), typeof(CheckBox), ""),
            TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(CheckBox), Color.Default),
            FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(CheckBox), -1d),
            FontNameProperty = BindableProperty.Create("FontName", typeof(string), typeof(CheckBox), "");

        public bool Checked { get => (bool)GetValue(CheckedProperty); set => SetValue(CheckedProperty, value); }
        public string CheckedText { get => (string)GetValue(CheckedTextProperty); set => SetValue(CheckedTextProperty, value); }
        public string UncheckedText { get => (string)GetValue(UncheckedTextProperty); set => SetValue(UncheckedTextProperty, value); }
        public string DefaultText { get => (string)GetValue(DefaultTextProperty); set => SetValue(DefaultTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontName { get => (string)GetValue(FontNameProperty); set => SetValue(FontNameProperty, value); }
    }

    public enum SeparatorOrientation { Vertical, Horizontal }

    public partial class Separator : View
    {
        public static readonly BindableProperty
            OrientationProperty = BindableProperty.Create("Orientation", typeof(SeparatorOrientation), typeof(Separator), SeparatorOrientation.Horizontal),
            ColorProperty = BindableProperty.Create("Color", typeof(Color), typeof(Separator), Color.Default),
            ThicknessProperty = BindableProperty.Create("Thickness", typeof(double), typeof(Separator), 1d);

        public SeparatorOrientation Orientation { get => (SeparatorOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }
    }
}
