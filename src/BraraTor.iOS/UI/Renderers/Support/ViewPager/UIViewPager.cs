/*
 * Presents a horizontally swiping UIPageViewController over a list of pages, each hosting the
 * native view rendered from a Xamarin.Forms element. UIViewPagerDataSource holds the ordered
 * PagerViewItem list and answers next and previous requests from each item's Index, so Index has
 * to match the item's position in that list. UIViewPagerDelegate passes UIKit's will-transition
 * and did-finish callbacks to two handlers built in the UIViewPager constructor. Those handlers
 * turn the first shown controller into a position and raise PageSelecting or PageSelected.
 * SetDataSource has to run before CurrentItem is set or SetCurrentItem is called, because both
 * read the stored data source.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using BraraTor.UI.Controls;
using UIKit;
using Xamarin.Forms.Platform.iOS;

using Xamarin.Forms;

namespace BraraTor.iOS.UI.Renderers.Support.ViewPager
{
    
    public class UIViewPager : UIPageViewController
    {
        /// <summary>
        /// Kept beside the base DataSource property so SetCurrentItem can fetch pages by position
        /// and Dispose can release it.
        /// </summary>
        UIViewPagerDataSource dataSource;

        /// <summary>
        /// Carries either the controllers from a transition, which the internal delegate fills, or
        /// a resolved Position, which PageSelected subscribers receive. Each instance created here
        /// fills only one of the two.
        /// </summary>
        public class PageSelectedEventArgs: IDisposable
        {
            public UIViewController[] Controllers { get; set; }
            public int Position { get; set; }

            public void Dispose()
            {
                Controllers.RemoveAll();
                Controllers = null;
            }
        }

        public class PageSelectingEventArgs: IDisposable
        {
            public int Position { get; set; }
            public UIViewController[] Controllers { get; set; }

            public void Dispose()
            {
                Controllers.RemoveAll();
                Controllers = null;
            }
        }

        /// <summary>
        /// Forwards UIKit page-transition callbacks to two plain event handlers. Sender is always
        /// passed as null, so receivers can rely only on the args.
        /// </summary>
        public class UIViewPagerDelegate : UIPageViewControllerDelegate
        {
            EventHandler<PageSelectedEventArgs> changedHandler;
            EventHandler<PageSelectingEventArgs> changingHandler;

            protected override void Dispose(bool disposing)
            {
                changedHandler = null;
                changingHandler = null;
                base.Dispose(disposing);
            }

            public UIViewPagerDelegate(EventHandler<PageSelectedEventArgs> changedHandler, EventHandler<PageSelectingEventArgs> changingHandler)
            {
                this.changedHandler = changedHandler;
                this.changingHandler = changingHandler;
            }

            /// <summary>
            /// Runs before a swipe begins. pendingViewControllers holds the incoming page, which is
            /// reported as a selecting event.
            /// </summary>
            public override void WillTransition(UIPageViewController pageViewController, UIViewController[] pendingViewControllers)
            {
                if (changingHandler != null)
                    changingHandler(null, new PageSelectingEventArgs { Controllers = pendingViewControllers });
            }

            /// <summary>
            /// If the swipe completed, the controllers now on screen are reported. If it was
            /// cancelled, previousViewControllers is reported instead, so listeners always learn
            /// which page stays visible.
            /// </summary>
            public override void DidFinishAnimating(UIPageViewController pageViewController, bool finished, UIViewController[] previousViewControllers, bool completed)
            {
                if (changedHandler != null)
                {
                    if (completed)
                    {
                        changedHandler(null, new PageSelectedEventArgs { Controllers = pageViewController.ViewControllers});                        
                    }
                    else
                    {
                        changedHandler(null, new PageSelectedEventArgs { Controllers = previousViewControllers });
                    }
                }
            }
        }

        /// <summary>
        /// Scroll style with horizontal orientation gives swipe paging. Spine location only affects
        /// the page-curl style.
        /// </summary>
        public UIViewPager() : base(
            UIPageViewControllerTransitionStyle.Scroll, 
            UIPageViewControllerNavigationOrientation.Horizontal, 
            UIPageViewControllerSpineLocation.Min)
        {
            // Both handlers take the Index of the first controller in the args and raise the
            // public event with it as Position, or with -1 when the array is empty. Every
            // controller is cast to PagerViewItem, so no other controller type may be shown.
            base.Delegate = new UIViewPagerDelegate(
                (sender, args) =>
                {
                    if (PageSelected != null)
                    {
                        PageSelected(this, new PageSelectedEventArgs { 
                            Position = args.Controllers.Length > 0 ? ((PagerViewItem)args.Controllers[0]).Index : -1});                        
                    }
                },
                (sender, args) =>
                {
                    if (PageSelecting != null)
                    {
                        PageSelecting(this, new PageSelectingEventArgs { 
                            Position = args.Controllers.Length > 0 ? ((PagerViewItem)args.Controllers[0]).Index : -1});
                    }
                });
            
            this.HidesBottomBarWhenPushed = true;
        }

        protected override void Dispose(bool disposing)
        {            
            if (dataSource != null)
                dataSource.Dispose();            
            // Delegate is disposed without a null check and relies on the constructor having set
            // it.
            Delegate.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Last known position. The getter overwrites it from the visible page whenever a page is
        /// shown.
        /// </summary>
        private int currentItem = 0;
        public int CurrentItem
        {
            get
            {
                // When a page is on screen, its Index takes precedence over the cached value. When
                // none is shown, such as before any data source is set, the cached value is
                // returned.
                if (ViewControllers.Length > 0)
                {                    
                    currentItem = ((PagerViewItem)ViewControllers[0]).Index;
                }
                return currentItem;
            }
            set
            {
                currentItem = value;
                SetCurrentItem(value, false);
            }
        }

        /// <summary>
        /// Direction comes from comparing the target with the visible position. Moving from 2 to 4
        /// slides Forward; moving from 4 to 2, or from 4 to 4, slides Reverse. The page is looked
        /// up directly in the list, so position must be within 0..Count-1.
        /// </summary>
        public void SetCurrentItem(int position, bool animated)
        {            
            var direction = UIPageViewControllerNavigationDirection.Reverse;
            if (position > CurrentItem)
                direction = UIPageViewControllerNavigationDirection.Forward;

            SetViewControllers(new UIViewController[] { dataSource.GetViewControllerAt(position) }, direction, animated, (finished) => { });
        }

        public override void ViewDidAppear(bool animated)
        {
            base.ViewDidAppear(animated);
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageSelectingEventArgs> PageSelecting;

        /// <summary>
        /// Sets the UIKit data source and the local copy together, then animates to the last item.
        /// A pager with 5 items therefore opens on index 4. With an empty list this would ask for
        /// index -1, so the list needs at least one item.
        /// </summary>
        public void SetDataSource(UIViewPagerDataSource dataSource)
        {            
            DataSource = this.dataSource = dataSource;
            SetCurrentItem(dataSource.Count - 1, true);
        }


    }

    /// <summary>
    /// Page controller that owns a Xamarin.Forms element, its platform renderer and the renderer's
    /// native view, and records its position in the pager.
    /// </summary>
    public class PagerViewItem : UIViewController
    {
        Element childView;
        UIView nativeView;
        IVisualElementRenderer renderer;

        protected override void Dispose(bool disposing)
        {            
            childView = null;
            nativeView.RemoveFromSuperview();
            nativeView = null;
            if (renderer != null)
            {
                renderer.Dispose();
            }
            renderer = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The renderer is created right away, so childView must be a VisualElement. The native
        /// view is attached only later, once View has loaded.
        /// </summary>
        public PagerViewItem(string title, int index, Element childView) : base()
        {
            this.childView = childView;
            Index = index;
            Title = title;            
            renderer = Xamarin.Forms.Platform.iOS.Platform.CreateRenderer((VisualElement)childView);
            nativeView = renderer.NativeView;            
        }

        public override void ViewDidLoad()
        {            
            base.ViewDidLoad();                        
            nativeView.WillMoveToSuperview(View);
            View.AddSubview(nativeView);
            nativeView.MovedToSuperview();
        }

        public override void ViewDidUnload()
        {
            base.ViewDidUnload();
            nativeView.RemoveFromSuperview();
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();
            // Sizes the rendered view to fill the page on every layout pass and lays out its
            // contents immediately, so size changes reach the Forms content.
            nativeView.Frame = View.Bounds;
            nativeView.LayoutSubviews();
        }

        public override void ViewDidLayoutSubviews()
        {
            base.ViewDidLayoutSubviews();
        }

        /// <summary>
        /// Position in the data source list. Next and previous lookups, and every reported
        /// position, depend on this matching the list index.
        /// </summary>
        public int Index { get; private set; }
    }

    public class UIViewPagerDataSource : UIPageViewControllerDataSource
    {
        protected override void Dispose(bool disposing)
        {            
            // The list is the caller's own reference, stored without copying, so clearing it here
            // also empties it for the caller.
            if (contentList != null)
                contentList.Clear();
            contentList = null;
            base.Dispose(disposing);
        }

        List<PagerViewItem> contentList;

        public int Count
        {
            get
            {
                return contentList.Count;
            }
        }

        public UIViewPagerDataSource(List<PagerViewItem> contentList)
        {
            
            this.contentList = contentList;
        }

        public UIViewController GetViewControllerAt(int index)
        {
            return contentList[index];
        }

        // Interface below

        public override UIViewController GetNextViewController(UIPageViewController pageViewController, UIViewController referenceViewController)
        {
            // In a 5-item list, going forward from Index 2 returns item 3. From the last index, 4,
            // it returns null, which tells UIKit there is no next page.
            var index = ((PagerViewItem)referenceViewController).Index;
            if (index < contentList.Count - 1)
            {
                index++;
                return GetViewControllerAt(index);
            }
            return null;
        }

        public override UIViewController GetPreviousViewController(UIPageViewController pageViewController, UIViewController referenceViewController)
        {
            // Going back from Index 3 returns item 2. From Index 0 it returns null, which stops
            // swiping past the first page.
            var index = ((PagerViewItem)referenceViewController).Index;
            if (index > 0)
            {
                index--;
                return GetViewControllerAt(index);
            }
            return null;
        }

       
    }
}
