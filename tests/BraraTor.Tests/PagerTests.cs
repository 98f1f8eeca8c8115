/*
 * Tests of the segmented control renderer and of the pager view renderer in its tabs and picker
 * styles. Each control is shown through TestApp.Show at a fixed size, and its native buttons are
 * found by title. The pager tests read the renderer's private fields "pager" and "pages" by
 * reflection to reach the page controller and the loaded page items. The text of the single label
 * on screen identifies the page that is shown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraraTor.iOS.UI.Renderers;
using BraraTor.iOS.UI.Renderers.Support.Picker;
using BraraTor.iOS.UI.Renderers.Support.ViewPager;
using BraraTor.UI.Controls;
using BraraTor.UI.Theme;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xunit;

namespace BraraTor.Tests
{
    public class PagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a freshly started
        /// app.
        /// </summary>
        public PagerTests() => TestApp.Start();

        static MiracleSegmentedControlRenderer Segmented(MiracleSegmentedControl control) =>
            TestApp.Show<MiracleSegmentedControlRenderer>(control, 300, 40);

        /// <summary>
        /// Single() makes segment titles unique within a control; a duplicate title would make this
        /// lookup throw.
        /// </summary>
        static UIButton Segment(MiracleSegmentedControlRenderer renderer, string title) =>
            TestApp.Find<UIButton>(renderer.Control).Single(b => b.Title(UIControlState.Normal) == title);

        [Fact]
        public void SegmentedControlSelectsOneValueOrTogglesSeveral()
        {
            var single = new MiracleSegmentedControl { ItemsSource = new[] { "Day", "Week", "Month" } };
            var renderer = Segmented(single);
            Assert.Equal(3, TestApp.Find<UIButton>(renderer.Control).Count());
            var selected = AppTheme.Current.AccentColor.ToUIColor();
            // A segment that is not selected uses the element's background colour, and a selected
            // one uses the theme accent colour.
            var normal = single.BackgroundColor.ToUIColor();

            TestApp.Tap(Segment(renderer, "Week"));
            Assert.Equal("Week", single.SelectedValue);
            Assert.Equal(selected, Segment(renderer, "Week").BackgroundColor);
            TestApp.Tap(Segment(renderer, "Month"));
            Assert.Equal("Month", single.SelectedValue);
            Assert.Equal(normal, Segment(renderer, "Week").BackgroundColor);
            Assert.Equal(selected, Segment(renderer, "Month").BackgroundColor);
            // Setting SelectedValue from code recolours the segments just as a tap does.
            single.SelectedValue = "Day";
            Assert.Equal(selected, Segment(renderer, "Day").BackgroundColor);

            var multi = new MiracleSegmentedControl { ItemsSource = new[] { "Day", "Week", "Month" }, MultiSelect = true };
            var multiRenderer = Segmented(multi);
            TestApp.Tap(Segment(multiRenderer, "Day"));
            TestApp.Tap(Segment(multiRenderer, "Month"));
            // SelectedValues keeps the order of the taps, and tapping a selected segment again
            // removes it.
            Assert.Equal(new object[] { "Day", "Month" }, multi.SelectedValues);
            TestApp.Tap(Segment(multiRenderer, "Day"));
            Assert.Equal(new object[] { "Month" }, multi.SelectedValues);
            Assert.Equal(normal, Segment(multiRenderer, "Day").BackgroundColor);
            multi.SelectedValues = new List<object> { "Week" };
            Assert.Equal(selected, Segment(multiRenderer, "Week").BackgroundColor);
            Assert.Equal(new object[] { "Week" }, multi.SelectedValues);
            // Week comes from code and Day from this tap, giving [Week, Day]. Both titles survive
            // the new ItemsSource, so that order is kept.
            TestApp.Tap(Segment(multiRenderer, "Day"));
            multi.ItemsSource = new[] { "Day", "Week" };
            Assert.Equal(new object[] { "Week", "Day" }, multi.SelectedValues);
            // Clearing SelectedValues with null removes every highlight.
            multi.SelectedValues = null;
            Assert.Equal(normal, Segment(multiRenderer, "Day").BackgroundColor);

            // An empty SelectedColors list must not stop a tap from selecting.
            var uncoloured = new MiracleSegmentedControl { ItemsSource = new[] { "Day" }, SelectedColors = new List<Color>() };
            TestApp.Tap(Segment(Segmented(uncoloured), "Day"));
            Assert.Equal("Day", uncoloured.SelectedValue);
        }

        [Fact]
        public void SegmentedControlAutoSelectsRowsAndSizesToItsText()
        {
            var control = new MiracleSegmentedControl { ItemsSource = new[] { "A", "B", "C" }, AutoSelectFirst = true, ButtonsPerRow = 2 };
            var renderer = Segmented(control);
            Assert.Equal("A", control.SelectedValue);
            var frames = TestApp.Find<UIButton>(renderer.Control).Select(b => b.Frame).ToArray();
            // ButtonsPerRow 2 on a 300-wide control gives two 150-wide columns. The third button
            // wraps to the next row at X 0, Y 20.
            Assert.Equal(new[] { 0d, 150d, 0d }, frames.Select(f => (double)f.X));
            Assert.Equal(new[] { 0d, 0d, 20d }, frames.Select(f => (double)f.Y));

            var shortText = new MiracleSegmentedControl { ItemsSource = new[] { "A", "B" } };
            var longText = new MiracleSegmentedControl { ItemsSource = new[] { "Alpha", "Bravo", "Charlie", "Delta", "Echo" } };
            Segmented(shortText);
            Segmented(longText);
            // The renderer writes WidthRequest and HeightRequest back to the element from its
            // text. Each of the five slots must be wider than "Charlie" measured in the control's
            // font.
            Assert.True(longText.WidthRequest > shortText.WidthRequest && shortText.WidthRequest > 0);
            Assert.True(longText.WidthRequest / 5 > "Charlie".StringSize(longText.Font.ToUIFont()).Width);
            Assert.True(longText.HeightRequest > 0);

            // SetElement on an existing renderer rebuilds the buttons for the new items: two here
            // instead of three.
            renderer.SetElement(new MiracleSegmentedControl { ItemsSource = new[] { "X", "Y" } });
            Assert.Equal(2, TestApp.Find<UIButton>(renderer.Control).Count());
        }

        static MiraclePagerView Pager(MiraclePagerView.PagerSelectorStyle style)
        {
            // Each title gets a label "page N", which ShownPage reads back.
            var pager = new MiraclePagerView { SelectorStyle = style, Titles = new List<string> { "1", "2", "3" } };
            foreach (var title in pager.Titles)
                pager.Children.Add(new Label { Text = "page " + title });
            return pager;
        }

        /// <summary>
        /// Reads the private field "pager" by name, so renaming that field breaks this helper.
        /// </summary>
        static UIViewPager PageController(MiraclePagerViewRenderer renderer) =>
            (UIViewPager)typeof(MiraclePagerViewRenderer).GetField("pager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);

        /// <summary>
        /// Single() requires the page controller's view to hold exactly one label, that is, exactly
        /// one page on screen.
        /// </summary>
        static string ShownPage(MiraclePagerViewRenderer renderer) =>
            TestApp.Find<UILabel>(PageController(renderer).View).Single().Text;

        [Fact]
        public void PagerWithTabsFollowsTabsSwipesAndSelectedPage()
        {
            var pager = Pager(MiraclePagerView.PagerSelectorStyle.TABS);
            var renderer = TestApp.Show<MiraclePagerViewRenderer>(pager, 300, 400);
            var tabs = TestApp.Find<UISegmentedControl>(renderer.Control).Single();
            // The tabs take a header 40 high across the full 300-point width.
            Assert.Equal(new Rectangle(0, 0, 300, 40), pager.HeaderBounds);

            tabs.SelectedSegment = 1;
            // The test sends ValueChanged itself so the change acts like a user tap.
            tabs.SendActionForControlEvents(UIControlEvent.ValueChanged);
            Assert.Equal(1, pager.SelectedPage);
            Assert.Equal("page 2", ShownPage(renderer));

            // A swipe moves both the element's SelectedPage and the selected tab.
            PageController(renderer).Swipe(UIPageViewControllerNavigationDirection.Forward);
            Assert.Equal(2, pager.SelectedPage);
            Assert.Equal(2, (int)tabs.SelectedSegment);
            Assert.Equal("page 3", ShownPage(renderer));

            // Setting SelectedPage from code moves both the page and the tab.
            pager.SelectedPage = 0;
            Assert.Equal("page 1", ShownPage(renderer));
            Assert.Equal(0, (int)tabs.SelectedSegment);
        }

        [Fact]
        public void PagerWithPickerShowsThePageChosenOnDone()
        {
            var pager = Pager(MiraclePagerView.PagerSelectorStyle.PICKER);
            var renderer = TestApp.Show<MiraclePagerViewRenderer>(pager, 300, 400);
            var field = TestApp.Find<UIPickerField>(renderer.Control).Single();
            var wheel = TestApp.Find<UIPickerView>(field.InputView).Single();

            wheel.Select(1, 0, true);
            // The wheel's model is notified by hand; the choice takes effect only when Done is
            // tapped, which sets the field text to "2" and moves the pager to page index 1.
            wheel.Model.Selected(wheel, 1, 0);
            TestApp.Tap(TestApp.Find<UIButton>(field.InputView).Single(b => b.Title(UIControlState.Normal) == "Done"));
            Assert.Equal("2", field.Text);
            Assert.Equal(1, pager.SelectedPage);
            Assert.Equal("page 2", ShownPage(renderer));

            var next = Pager(MiraclePagerView.PagerSelectorStyle.TABS);
            // Swapping in a tabs-style pager rebuilds the renderer. The drain lets that rebuild
            // finish before SelectedPage is set.
            renderer.SetElement(next);
            Foundation.MainQueue.Drain();
            next.SelectedPage = 2;
            Assert.Equal("page 3", ShownPage(renderer));
        }

        [Fact]
        public void PagerWithoutSwipeStaysAndWithoutLazyLoadingLoadsEveryPage()
        {
            var pager = Pager(MiraclePagerView.PagerSelectorStyle.TABS);
            pager.AllowSwipe = false;
            pager.LazyLoadPages = false;
            var renderer = TestApp.Show<MiraclePagerViewRenderer>(pager, 300, 400);
            // With LazyLoadPages false, every page item has its view loaded as soon as the pager
            // is shown.
            var pages = (List<PagerViewItem>)typeof(MiraclePagerViewRenderer).GetField("pages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);
            Assert.All(pages, page => Assert.True(page.IsViewLoaded));

            pager.SelectedPage = 0;
            // With AllowSwipe false the swipe is ignored and page 0 stays on screen.
            PageController(renderer).Swipe(UIPageViewControllerNavigationDirection.Forward);
            Assert.Equal(0, pager.SelectedPage);
            Assert.Equal("page 1", ShownPage(renderer));

            // Turning AllowSwipe back on takes effect without showing the pager again.
            pager.AllowSwipe = true;
            PageController(renderer).Swipe(UIPageViewControllerNavigationDirection.Forward);
            Assert.Equal(1, pager.SelectedPage);
        }
    }
}
