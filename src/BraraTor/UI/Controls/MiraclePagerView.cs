// BraraTor shared core: pages side by side, one shown at a time, chosen by tabs or a picker over their titles.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BraraTor.UI.Controls
{
    public class MiraclePagerView : View
    {
        public enum PagerSelectorStyle { NONE, TABS, PICKER }

        public static readonly BindableProperty SelectedPageProperty = Bindable.Create<MiraclePagerView, int>(nameof(SelectedPage));
        public static readonly BindableProperty AllowSwipeProperty = Bindable.Create<MiraclePagerView, bool>(nameof(AllowSwipe), true);
        public static readonly BindableProperty LazyLoadPagesProperty = Bindable.Create<MiraclePagerView, bool>(nameof(LazyLoadPages), true);
        public static readonly BindableProperty SelectorStyleProperty =
            Bindable.Create<MiraclePagerView, PagerSelectorStyle>(nameof(SelectorStyle), PagerSelectorStyle.TABS);

        public int SelectedPage { get { return (int)GetValue(SelectedPageProperty); } set { SetValue(SelectedPageProperty, value); } }
        public bool AllowSwipe { get { return (bool)GetValue(AllowSwipeProperty); } set { SetValue(AllowSwipeProperty, value); } }
        // True: a page's view is loaded when it is first shown; false: all at once.
        public bool LazyLoadPages { get { return (bool)GetValue(LazyLoadPagesProperty); } set { SetValue(LazyLoadPagesProperty, value); } }
        public PagerSelectorStyle SelectorStyle { get { return (PagerSelectorStyle)GetValue(SelectorStyleProperty); } set { SetValue(SelectorStyleProperty, value); } }

        // The pages and their titles, by index.
        public List<View> Children { get; } = new List<View>();
        public List<string> Titles { get; set; } = new List<string>();

        public IEnumerable<KeyValuePair<string, View>> ChildControls
        {
            get { return Titles.Zip(Children, (title, view) => new KeyValuePair<string, View>(title, view)); }
        }

        public Color TabBackgroundColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public Color SelectedTabBackgroundColor { get; set; } = Color.Default;
        public Color SelectedTabTextColor { get; set; } = Color.Default;

        // Where the selector sits, set by the renderer.
        public Rectangle HeaderBounds { get; set; }
    }
}
