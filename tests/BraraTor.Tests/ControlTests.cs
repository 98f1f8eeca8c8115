/*
 * Exercises the iOS renderers of the app's custom Xamarin.Forms controls by showing each element
 * through TestApp, changing its properties, and checking the native UIKit control that results.
 * Each test builds an element and gets its renderer from TestApp.Show, sometimes with a width and
 * height. It then asserts on renderer.Control, or on subviews found with TestApp.Find. Property
 * changes made after Show are expected to reach the native control at once. Image loading is the
 * exception: those tests wait by draining the main queue. The colour fields are shared by every
 * test and are only set on elements or compared after ToUIColor.
 */
using System;
using System.IO;
using System.Linq;
using BraraTor.iOS.UI.Renderers;
using BraraTor.iOS.UI.Renderers.Support.UILabelControl;
using BraraTor.UI.Controls;
using BraraTor.UI.Theme;
using Foundation;
using Steema.TeeChart;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using XLabs.Forms.Controls;
using Xunit;

namespace BraraTor.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Pure RGB colours, with components given from 0 to 1, so a match after ToUIColor shows
        /// exactly which property reached the native view.
        /// </summary>
        static readonly Color Red = new Color(1, 0, 0), Green = new Color(0, 1, 0), Blue = new Color(0, 0, 1);
        /// <summary>
        /// Yellow mixes full red and green; Gray is half intensity on every channel.
        /// </summary>
        static readonly Color Yellow = new Color(1, 1, 0), Gray = new Color(0.5, 0.5, 0.5);

        /// <summary>
        /// xUnit creates a fresh instance for each test, so TestApp.Start runs before every test in
        /// this class.
        /// </summary>
        public ControlTests() => TestApp.Start();

        [Fact]
        public void DatePickerIsEmptyUntilSetShowsItsFormatAndFillsTodayOnFocus()
        {
            // The Bold attribute should surface in the native font name, which the test checks
            // with its "-Bold" suffix.
            var picker = new MiracleDatePicker { Format = "dd/MM/yyyy", Font = Font.SystemFontOfSize(20, FontAttributes.Bold) };
            var renderer = TestApp.Show<MiracleDatePickerRenderer>(picker, 30, 40);
            // A new picker with no date set shows empty text, not a formatted default date.
            Assert.Equal("", renderer.Control.Text);
            Assert.EndsWith("-Bold", renderer.Control.Font.Name);

            // With "dd/MM/yyyy", 9 March 2026 formats as 09/03/2026, and the renderer widens the
            // element past the 30 it was shown at.
            picker.Date = new DateTime(2026, 3, 9);
            Assert.Equal("09/03/2026", renderer.Control.Text);
            Assert.True(picker.WidthRequest > 30);

            // DateTime.MinValue counts as no date and clears the text. Focusing the field then
            // fills in today's date and formats it.
            picker.Date = DateTime.MinValue;
            Assert.Equal("", renderer.Control.Text);
            renderer.Control.BecomeFirstResponder();
            Assert.Equal(DateTime.Today, picker.Date.Date);
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), renderer.Control.Text);

            // Disabling dims the native layer to half opacity, and re-enabling restores it to
            // full.
            picker.IsEnabled = false;
            Assert.Equal(0.5f, renderer.Control.Layer.Opacity);
            picker.IsEnabled = true;
            Assert.Equal(1f, renderer.Control.Layer.Opacity);

            // Setting a colour and then Color.Default, followed by a swap to a new element with no
            // date, must leave the field empty.
            picker.BackgroundColor = Red;
            picker.BackgroundColor = Color.Default;
            renderer.SetElement(new MiracleDatePicker { Font = Font.SystemFontOfSize(20) });
            Assert.Equal("", renderer.Control.Text);
        }

        [Fact]
        public void TimePickerIsEmptyWithoutTimeShowsItsFormatAndFillsMidnightOnFocus()
        {
            // Same checks as the date picker, but with a nullable Time and the Italic font
            // attribute.
            var picker = new MiracleTimePicker { Format = "HH:mm", Font = Font.SystemFontOfSize(18, FontAttributes.Italic) };
            var renderer = TestApp.Show<MiracleTimePickerRenderer>(picker);
            Assert.Equal("", renderer.Control.Text);
            Assert.EndsWith("-Italic", renderer.Control.Font.Name);

            picker.Time = new TimeSpan(14, 30, 0);
            Assert.Equal("14:30", renderer.Control.Text);

            // A null time clears the text. Focusing then sets the time to midnight, which "HH:mm"
            // shows as 00:00.
            picker.Time = null;
            Assert.Equal("", renderer.Control.Text);
            renderer.Control.BecomeFirstResponder();
            Assert.Equal(TimeSpan.Zero, picker.Time);
            Assert.Equal("00:00", renderer.Control.Text);

            picker.IsEnabled = false;
            Assert.Equal(0.5f, renderer.Control.Layer.Opacity);
            picker.IsEnabled = true;
            Assert.Equal(1f, renderer.Control.Layer.Opacity);

            picker.BackgroundColor = Red;
            picker.BackgroundColor = Color.Default;
            renderer.SetElement(new MiracleTimePicker());
            Assert.Equal("", renderer.Control.Text);
        }

        [Fact]
        public void LabelSplitsPaddingAndAddsItToTheDesiredHeight()
        {
            // Both labels share text and font, so any difference in desired height comes only from
            // Padding. That difference is 10 in total, 5 above and 5 below, plus the extra Padding
            // the existing comment describes: 20 in all.
            var label = new MiracleLabel { Text = "Hi", Padding = 10, TextColor = Red, BackgroundColor = Blue, FontSize = 14, FontAttributes = FontAttributes.Bold };
            var plain = new MiracleLabel { Text = "Hi", FontSize = 14, FontAttributes = FontAttributes.Bold };
            var renderer = TestApp.Show<MiracleLabelRenderer>(label);
            var plainRenderer = TestApp.Show<MiracleLabelRenderer>(plain);

            // A Padding of 10 is stored on the native CustomLabel as 5, half for each side.
            Assert.Equal(5f, Assert.IsType<CustomLabel>(renderer.Control).padding);
            Assert.Equal(Red.ToUIColor(), renderer.Control.TextColor);
            Assert.Equal(Blue.ToUIColor(), renderer.Control.BackgroundColor);
            Assert.EndsWith("-Bold", renderer.Control.Font.Name);
            // The text rect grows by the half paddings above and below; the desired height then adds Padding.
            Assert.Equal(plainRenderer.GetDesiredSize(300, 300).Request.Height + 20, renderer.GetDesiredSize(300, 300).Request.Height);
        }

        [Fact]
        public void EditorShowsPlaceholderWhileEmptyAndGrowsWithText()
        {
            // MaximumHeight bounds how far the editor may grow. IsEditable false must still leave
            // scrolling on, because a maximum is set.
            var editor = new MiracleEditor
            {
                Font = Font.SystemFontOfSize(15), TextColor = Red, HorizontalTextAlignment = TextAlignment.Center, BackgroundColor = Yellow,
                Placeholder = "Notes", PlaceholderTextColor = Gray, MaximumHeight = 200, IsEditable = false, MinimumHeightRequest = 40
            };
            // Shown at 300 wide so that long text wraps and forces the height to grow from its 40
            // minimum.
            var renderer = TestApp.Show<MiracleEditorRenderer>(editor, 300, 40);
            var control = renderer.Control;
            Assert.Equal(UITextAlignment.Center, control.TextAlignment);
            Assert.Equal(Red.ToUIColor(), control.TextColor);
            Assert.Equal(Yellow.ToUIColor(), control.BackgroundColor);
            Assert.True(control.ScrollEnabled);
            Assert.False(control.Editable);
            // The placeholder is the only UILabel inside the text view. It is visible while the
            // text is empty.
            var placeholder = TestApp.Find<UILabel>(control).Single();
            Assert.Equal("Notes", placeholder.Text);
            Assert.Equal(Gray.ToUIColor(), placeholder.TextColor);
            Assert.False(placeholder.Hidden);

            // About 200 characters wrap onto several lines, lifting HeightRequest above the 40
            // minimum but below the 200 cap.
            editor.Text = string.Concat(Enumerable.Repeat("word ", 40));
            Assert.True(placeholder.Hidden);
            Assert.InRange(editor.HeightRequest, 41, 199);
            // Ten times as much text would overflow, so the height stops at exactly MaximumHeight.
            editor.Text = string.Concat(Enumerable.Repeat("word ", 400));
            Assert.Equal(200, editor.HeightRequest);
            editor.Text = "";
            Assert.False(placeholder.Hidden);

            editor.IsEnabled = false;
            Assert.Equal(0.5f, control.Layer.Opacity);
            // An editor without a maximum keeps scrolling off, since it can always grow instead.
            var unlimited = TestApp.Show<MiracleEditorRenderer>(new MiracleEditor());
            Assert.False(unlimited.Control.ScrollEnabled);
            // A MaximumHeight of 0 is read as no limit, so the same text grows the height past 40
            // without the 200 cap.
            var growing = new MiracleEditor { MaximumHeight = 0, MinimumHeightRequest = 40 };
            TestApp.Show<MiracleEditorRenderer>(growing, 300, 40);
            growing.Text = string.Concat(Enumerable.Repeat("word ", 40));
            Assert.InRange(growing.HeightRequest, 41, 1000);
        }

        [Fact]
        public void ButtonAlignsDimsClicksAndDrawsItsBackgroundImage()
        {
            // A 20 by 20 PNG in Documents serves as the background image. The test later checks
            // that it is stretched to the button's own size.
            var image = TestApp.WritePng(Path.Combine(TestApp.Documents, "bg.png"), 20, 20);
            // Start and End map to UIKit's Left and Bottom content alignment.
            var button = new MiracleButton { Text = "Go", TextColor = Red, XAlign = TextAlignment.Start, YAlign = TextAlignment.End, BackgroundImageSource = ImageSource.FromFile(image) };
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;
            var renderer = TestApp.Show<MiracleButtonRenderer>(button, 100, 40);
            var control = renderer.Control;

            Assert.Equal(UIControlContentHorizontalAlignment.Left, control.HorizontalAlignment);
            Assert.Equal(UIControlContentVerticalAlignment.Bottom, control.VerticalAlignment);
            // UIEdgeInsets takes top, left, bottom, right, so this is 2 points vertically and 10
            // horizontally.
            Assert.Equal(new UIEdgeInsets(2, 10, 2, 10), control.ContentEdgeInsets);
            // Only the alpha of the title colour per state is compared, rounded to two places: 0.5
            // when disabled and 0.8 when selected.
            control.TitleColor(UIControlState.Disabled).GetRGBA(out _, out _, out _, out var disabledAlpha);
            control.TitleColor(UIControlState.Selected).GetRGBA(out _, out _, out _, out var selectedAlpha);
            Assert.Equal((0.5, 0.8), (Math.Round((double)disabledAlpha, 2), Math.Round((double)selectedAlpha, 2)));

            // PerformClick must raise the Forms Clicked event exactly once.
            button.PerformClick();
            Assert.Equal(1, clicks);

            // The normal-state background is redrawn at the 100 by 40 size the button was shown
            // at, and highlighted and disabled images also exist.
            var background = control.BackgroundImageForState(UIControlState.Normal);
            Assert.Equal((100d, 40d), ((double)background.Size.Width, (double)background.Size.Height));
            Assert.NotNull(control.BackgroundImageForState(UIControlState.Highlighted));
            Assert.NotNull(control.BackgroundImageForState(UIControlState.Disabled));
        }

        [Fact]
        public void ImageHighlightsWhileTouchedAndScalesDownOnce()
        {
            // A 1000 by 500 source shown in a 100 by 100 view. The loaded image keeps the 2:1
            // aspect at 200 by 100.
            TestApp.WritePng(Path.Combine(TestApp.Documents, "big.png"), 1000, 500);
            var image = new MiracleImage { IsClickable = true };
            var renderer = TestApp.Show<MiracleImageRenderer>(image, 100, 100);
            // FilePath is relative to the app home, hence the "Documents/" prefix, and it loads
            // asynchronously.
            image.FilePath = "Documents/big.png";
            TestApp.DrainUntil(() => renderer.Control.Image != null && renderer.Control.Image.Size.Width == 200 && renderer.Control.Image.Size.Height == 100);
            Assert.NotNull(renderer.Control.HighlightedImage);

            // Touch handling toggles Highlighted: on at touch start and off at touch end, using
            // the highlighted image prepared at load time.
            renderer.TouchesBegan(new NSSet(), new UIEvent());
            Assert.True(renderer.Control.Highlighted);
            renderer.TouchesEnded(new NSSet(), new UIEvent());
            Assert.False(renderer.Control.Highlighted);
        }

        [Fact]
        public void ImageWithUnreadableFileStopsUpdating()
        {
            // Text saved under a .png name cannot be decoded as an image.
            File.WriteAllText(Path.Combine(TestApp.Documents, "broken.png"), "not a picture");
            var good = TestApp.WritePng(Path.Combine(TestApp.Documents, "good.png"), 10, 10);
            var image = new MiracleImage();
            var renderer = TestApp.Show<MiracleImageRenderer>(image, 100, 100);

            // After the broken file fails, even a valid Source set later must not load. The drains
            // around the sleep give any queued work a chance to run before the null check.
            image.FilePath = "Documents/broken.png";
            image.Source = ImageSource.FromFile(good);
            MainQueue.Drain();
            System.Threading.Thread.Sleep(200);
            MainQueue.Drain();
            Assert.Null(renderer.Control.Image);

            // Attaching a fresh element through SetElement resets that state, and its Source loads
            // normally.
            var other = new MiracleImage();
            renderer.SetElement(other);
            other.Source = ImageSource.FromFile(good);
            MainQueue.Drain();
            Assert.NotNull(renderer.Control.Image);
        }

        [Fact]
        public void ListCellAndSwitchTakeTheirStyle()
        {
            // Two items give the list real cells to inspect. Each cell comes from a
            // MiracleViewCell template.
            var list = new MiracleListView
            {
                ItemTemplate = new DataTemplate(() => new MiracleViewCell { View = new Label { Text = "row" } }),
                ItemsSource = new[] { "a", "b" }
            };
            var listRenderer = TestApp.Show<MiracleListViewRenderer>(list);
            Assert.Equal(UITableViewCellSeparatorStyle.None, listRenderer.Control.SeparatorStyle);
            var cell = TestApp.Find<UITableViewCell>(listRenderer.Control).First();
            // A selected row's background takes the current theme's selector colour.
            Assert.Equal(AppTheme.Current.ListViewSelectorColor.ToUIColor(), cell.SelectedBackgroundView.BackgroundColor);

            var toggle = new MiracleSwitch { OnColorTint = Green, OffColorTint = Red };
            // The switch is shown through the generic renderer interface and cast to
            // SwitchRenderer, the type the renderer is expected to be.
            var switchRenderer = (SwitchRenderer)TestApp.Show<IVisualElementRenderer>(toggle);
            Assert.Equal(Green.ToUIColor(), switchRenderer.Control.OnTintColor);
            Assert.Equal(UIColor.White, switchRenderer.Control.BackgroundColor);
            // The renderer gives the switch a white background with a corner radius of 16.
            Assert.Equal(16, (double)switchRenderer.Control.Layer.CornerRadius);
        }

        [Fact]
        public void CheckBoxTogglesOnTapAndSeparatorDrawsItsLine()
        {
            var box = new CheckBox { DefaultText = "Agree" };
            var boxRenderer = TestApp.Show<MiracleCheckBoxRenderer>(box);
            // Each tap on the native control flips Checked, so two taps return it to false.
            TestApp.Tap(boxRenderer.Control);
            Assert.True(box.Checked);
            TestApp.Tap(boxRenderer.Control);
            Assert.False(box.Checked);

            var line = new Separator { Color = Red, Thickness = 3 };
            var lineRenderer = TestApp.Show<MiracleSeparatorRenderer>(line);
            Assert.Equal(Red.ToUIColor(), lineRenderer.Control.StrokeColor);
            Assert.Equal(3, lineRenderer.Control.Thickness);
        }

        /// <summary>
        /// Returns true only for non-empty text whose underline attribute at index 0 spans the
        /// whole string, so partial underlining counts as false.
        /// </summary>
        static bool Underlined(NSAttributedString text)
        {
            return text.Length > 0 && text.GetAttribute(UIStringAttributeKey.UnderlineStyle.ToString(), 0, out var range) != null && range.Length == text.Length;
        }

        [Fact]
        public void UnderlineEffectUnderlinesLabelFieldAndButtonUntilDetached()
        {
            var label = new Label { Text = "Link" };
            var entry = new Entry { Text = "Field" };
            var button = new Button { Text = "Press" };
            // The effect acts on the native control, which is the first subview of each renderer's
            // view.
            var labelControl = (UILabel)TestApp.Show<IVisualElementRenderer>(label).NativeView.Subviews[0];
            var fieldControl = (UITextField)TestApp.Show<IVisualElementRenderer>(entry).NativeView.Subviews[0];
            var buttonControl = (UIButton)TestApp.Show<IVisualElementRenderer>(button).NativeView.Subviews[0];

            // The effect is resolved by its registered name, and a separate instance is added to
            // each view.
            foreach (var view in new View[] { label, entry, button })
                view.Effects.Add(Effect.Resolve("BraraTor.MiracleUnderlineEffect"));
            Assert.True(Underlined(labelControl.AttributedText));
            Assert.True(Underlined(fieldControl.AttributedText));
            Assert.True(Underlined(buttonControl.TitleLabel.AttributedText));

            // Clearing Effects detaches the effect, which must remove the underline from all three
            // controls.
            foreach (var view in new View[] { label, entry, button })
                view.Effects.Clear();
            Assert.False(Underlined(labelControl.AttributedText));
            Assert.False(Underlined(fieldControl.AttributedText));
            Assert.False(Underlined(buttonControl.TitleLabel.AttributedText));
        }

        [Fact]
        public void ChartShowsTheElementsChartAndFollowsANewOne()
        {
            var element = new MiracleCartesianChart();
            var renderer = TestApp.Show<MiracleCartesianChartRenderer>(element);
            // The native view draws the element's own Chart instance, not a copy, and is rebound
            // when the property is replaced.
            Assert.Same(element.Chart, renderer.Control.Chart);

            var replacement = new Chart();
            element.Chart = replacement;
            Assert.Same(replacement, renderer.Control.Chart);
        }
    }
}
