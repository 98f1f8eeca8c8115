/*
 * Shows a Xamarin.Forms pager element on iOS as one container view: a selector strip on top and a
 * swipeable page view below it. When an element is attached, the renderer wraps each child in a
 * page item for the pager's data source and builds a picker or tab selector from the titles. It
 * then applies size, swipe, preloading and the selected page. Pager swipes, selector taps and
 * element property changes all end in the element's SelectedPage, which keeps the pager, the
 * selector and the element on the same index. Detaching an element unhooks the handlers and
 * disposes the views, the pages and the child renderers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CoreGraphics;
using BraraTor.iOS.UI.Renderers.Support.ViewPager;
using BraraTor.iOS.UI.Renderers.Support.Picker;
using BraraTor.UI.Controls;
using UIKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Rectangle = CoreGraphics.CGRect;
using BraraTor.iOS.Platform;

namespace BraraTor.iOS.UI.Renderers
{
	public class MiraclePagerViewRenderer : ViewRenderer<MiraclePagerView, UIView>
	{
		/// <summary>
		/// Page items in the same order as Element.Children and Element.Titles. RenderPages
		/// rebuilds this list and CleanUp disposes it.
		/// </summary>
		List<PagerViewItem> pages = new List<PagerViewItem>();

		UIView container;
		UIViewPager pager;
		UIView selectorContainer;
		UIPickerField picker;
		UIScrollableSegmentedController segmented;

		/// <summary>
		/// Height of the selector strip: 80 when the device model contains "ipad", otherwise 40. On
		/// an iPhone with an element height of 600, the pager sits at y 40 with height 560.
		/// </summary>
		int pickerHeight = new DeviceInfo().Model.Contains("ipad") ? 80 : 40;

		protected override void OnElementChanged(ElementChangedEventArgs<MiraclePagerView> e)
		{
			if (e.OldElement != null)
			{				
				// Runs before new views are built, so handlers on the old picker, tabs and pager
				// stop calling into this renderer.
				CleanUp(e);
			}

			if (e.NewElement != null)
			{
				container = new UIView();
				pager = new UIViewPager();
				selectorContainer = new UIView();

				container.AddSubview(selectorContainer);
				container.AddSubview(pager.View);

				// This must come before SetSize, because SetSize does nothing while Control is
				// null.
				SetNativeControl(container);

				// Order matters: SetSize frames the selector that SetSelector created,
				// SetLazyLoadPages needs the pages, and SetSelectedPage runs last, once the data
				// source and the selector exist.
				RenderPages();
				SetSelector();

                SetSize();
                SetAllowSwipe();
                SetLazyLoadPages();
                SetSelectedPage();
			}		

			base.OnElementChanged(e);
		}

		void CleanUp(ElementChangedEventArgs<MiraclePagerView> e)
		{
			// Unhooks only the selector that matches the old element's style. Both selectors are
			// then disposed if present.
			if (e.OldElement.SelectorStyle == MiraclePagerView.PagerSelectorStyle.PICKER)
			{
				if (picker != null)
					picker.ItemSelected -= selector_ItemSelected;
			}
			else if(e.OldElement.SelectorStyle == MiraclePagerView.PagerSelectorStyle.TABS)
			{
				if (segmented != null)
					segmented.ItemSelected -= selector_ItemSelected;
			}

			if (pager != null)
			{
				pager.PageSelected -= pager_PageSelected;
				pager.PageSelecting -= pager_PageSelecting;
			}
			

            if (picker != null)
                picker.Dispose();

            if (segmented != null)
                segmented.Dispose();

            foreach (var page in pages)
            {
                page.Dispose();
            }
            pages.Clear();
            pages = new List<PagerViewItem>();

		    if (pager != null)
			{
				pager.Dispose();
            }
            pager = null;
			

			if (selectorContainer != null)
				selectorContainer.Dispose();
            selectorContainer = null;


            if (container != null)
                container.Dispose();
            container = null;

            // Disposes the platform renderers of the old element's child views, which the pages
            // had shown.
            foreach (var child in e.OldElement.ChildControls)
            {
                IVisualElementRenderer renderer = Xamarin.Forms.Platform.iOS.Platform.GetRenderer(child.Value);

                if (renderer != null)
                    renderer.Dispose();
            }
		}

		/// <summary>
		/// Copies the position the pager is moving to into the active selector and into the
		/// element. The event args are disposed once they have been read.
		/// </summary>
		void pager_PageSelecting(object sender, UIViewPager.PageSelectingEventArgs e)
		{
			if (Element != null)
			{
				if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.PICKER)
				{
					if (picker != null)
						picker.SelectedIndex = e.Position;
				}
				else if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.TABS)
				{
					if (segmented != null)
						segmented.SelectedIndex = e.Position;
				}

				Element.SelectedPage = e.Position;

				e.Dispose();
			}
		}

		/// <summary>
		/// Same sync as PageSelecting, run for the page the pager settled on.
		/// </summary>
		void pager_PageSelected(object sender, UIViewPager.PageSelectedEventArgs e)
		{
			if (Element != null)
			{ 
				if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.PICKER)
				{
					if (picker != null)
						picker.SelectedIndex = e.Position;
				}
				else if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.TABS)
				{
					if (segmented != null)
						segmented.SelectedIndex = e.Position;
				}

				Element.SelectedPage = e.Position;

                e.Dispose();
            }
		}

		/// <summary>
		/// A selector choice moves the pager with animation, then updates the element. The property
		/// change that follows reaches SetSelectedPage, which calls the pager only if its current
		/// item differs.
		/// </summary>
		void selector_ItemSelected(object sender, SelectionChangedEventArgs e)
		{
            if(pager != null)
		      pager.SetCurrentItem(e.SelectedIndex, true);
		    
            Element.SelectedPage = e.SelectedIndex;
		}

        protected override void OnElementPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// A change to width or height redoes the whole layout. A change to the selector style
			// rebuilds only the selector.
			if (e.PropertyName == MiraclePagerView.WidthProperty.PropertyName)
				SetSize();
			else if (e.PropertyName == MiraclePagerView.HeightProperty.PropertyName)
				SetSize();
			else if (e.PropertyName == MiraclePagerView.SelectedPageProperty.PropertyName)
				SetSelectedPage();
            else if (e.PropertyName == MiraclePagerView.AllowSwipeProperty.PropertyName)
                SetAllowSwipe();
            else if (e.PropertyName == MiraclePagerView.LazyLoadPagesProperty.PropertyName)
                SetLazyLoadPages();
            else if (e.PropertyName == MiraclePagerView.SelectorStyleProperty.PropertyName)
                SetSelector();				
		}

        /// <summary>
        /// Swiping is switched by setting ScrollEnabled on each direct UIScrollView subview of the
        /// pager's view.
        /// </summary>
        void SetAllowSwipe()
        {
            foreach (var view in pager.View.Subviews)
                if (view is UIScrollView)
                    ((UIScrollView)view).ScrollEnabled = Element.AllowSwipe;
        }

        void SetLazyLoadPages()
        {
            // When lazy loading is off, each page's view is loaded now. Turning lazy loading back
            // on does not unload pages.
            if (!Element.LazyLoadPages)
                foreach (var page in pages)
                    page.LoadViewIfNeeded();
        }

        void SetSelector()
		{
			List<string> titles = new List<string>();

			// Titles are copied only for a style other than NONE. An empty list removes the
			// current selector and adds none.
			if (Element != null && Element.Titles != null && Element.SelectorStyle != MiraclePagerView.PagerSelectorStyle.NONE)
			{
				foreach (string title in Element.Titles)
				{
					titles.Add(title);
				}
			}

			if (picker != null)
				picker.ItemSelected -= selector_ItemSelected;
			if (segmented != null)
				segmented.ItemSelected -= selector_ItemSelected;
			// Clears the strip so that a style change never leaves both selectors on screen.
			foreach (var view in selectorContainer.Subviews)
				view.RemoveFromSuperview();

		    if (titles.Count > 0)
			{
				switch (Element.SelectorStyle)
				{
					case MiraclePagerView.PagerSelectorStyle.PICKER:
                        picker = new UIPickerField(titles);                        
						picker.ItemSelected += selector_ItemSelected;

						// selectorContainer sits at 0,0, so its frame also works as the selector's
						// bounds inside it.
						picker.Frame = selectorContainer.Frame;

                        // The selection starts at 0. SetSelectedPage then moves it to the
                        // element's page.
                        picker.SelectedIndex = 0;

                        selectorContainer.AddSubview(picker);
						break;
					case MiraclePagerView.PagerSelectorStyle.TABS:
						// Color.Default becomes null, so the segmented controller keeps its own
						// color for that slot.
						var tabBackgroundColor = Element.TabBackgroundColor != Color.Default ? Element.TabBackgroundColor.ToUIColor() : null;
                        var textColor = Element.TextColor != Color.Default ? Element.TextColor.ToUIColor() : null;
                        var selectedTabBackgroundColor = Element.SelectedTabBackgroundColor != Color.Default ? Element.SelectedTabBackgroundColor.ToUIColor() : null;
                        var selectedTabTextColor = Element.SelectedTabTextColor != Color.Default ? Element.SelectedTabTextColor.ToUIColor() : null;

                        segmented = new UIScrollableSegmentedController(titles, tabBackgroundColor, textColor, selectedTabBackgroundColor, selectedTabTextColor);
						segmented.ItemSelected += selector_ItemSelected;

						segmented.View.Frame = selectorContainer.Frame;

                        segmented.SelectedIndex = 0;

                        selectorContainer.AddSubview(segmented.View);
						break;
					default:
						break;
				}
			}
        }

        void SetSelectedPage()
		{
			if (Element != null && pager != null && Element.Children.Count > 0)
			{
				// A negative SelectedPage is ignored. The pager jumps without animation, and only
				// when its index differs.
				if (Element.SelectedPage >= 0)
				{
					if (Element.SelectedPage != pager.CurrentItem)
					{
						pager.SetCurrentItem(Element.SelectedPage, false);
					}

					if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.PICKER)
					{
						// The selector is set only when its index differs, which avoids redundant
						// assignments.
						if (picker != null && picker.SelectedIndex != Element.SelectedPage)
							picker.SelectedIndex = Element.SelectedPage;
					}
					else if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.TABS)
					{
						if (segmented != null && segmented.SelectedIndex != Element.SelectedPage)
							segmented.SelectedIndex = Element.SelectedPage;
					}
				}		
			}
		}

		void SetSize()
		{
			if (Control != null)
			{
				// A width or height that is not positive (for example -1 before layout) keeps the
				// container's current value for that dimension.
				var outerFrame = container.Frame;
				if (Element.Width > 0)
					outerFrame.Width = (nfloat)Element.Width;
				if (Element.Height > 0)
					outerFrame.Height = (nfloat)Element.Height;
				container.Frame = outerFrame;
	
				Frame = outerFrame;

				if (pager != null)
					pager.View.Frame = new Rectangle(0, pickerHeight, outerFrame.Width, outerFrame.Height - pickerHeight);

				if (selectorContainer != null)
				{
					selectorContainer.Frame = new Rectangle(0, 0, outerFrame.Width, pickerHeight);					
				    
                    // Reports the strip's rectangle back to the element, in element coordinates.
                    Element.HeaderBounds = new Xamarin.Forms.Rectangle(0, 0, outerFrame.Width, pickerHeight);

                    if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.PICKER)
					{
						if (picker != null)
							picker.Frame = selectorContainer.Frame;
					}
					else if (Element.SelectorStyle == MiraclePagerView.PagerSelectorStyle.TABS)
					{
						if (segmented != null)
							segmented.View.Frame = selectorContainer.Frame;
					}
				}				
			}
		}
        
        void RenderPages()
		{
			pages.Clear();

			if (Element != null && Element.Children != null)
			{
				int reuseIdentifier = 0;

				for (int i = 0; i < Element.Children.Count; i++)
				{
				    // Titles is indexed by child position, so it needs at least as many entries as
				    // Children. The reuse identifier always equals i.
				    pages.Add(new PagerViewItem(Element.Titles[i], reuseIdentifier, Element.Children[i]));
					reuseIdentifier += 1;
				}

				if (pager != null)
				{
				    pager.SetDataSource(new UIViewPagerDataSource(pages));

				    // CleanUp removes these handlers. If RenderPages runs more than once on the
				    // same pager, each handler is added again.
				    pager.PageSelected += pager_PageSelected;
				    pager.PageSelecting += pager_PageSelecting;
				}
			}
		}
	}
}
