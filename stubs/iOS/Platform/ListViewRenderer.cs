// Stand-in for Xamarin.Forms.Platform.iOS ListViewRenderer (UITableView fed by the ListView's items) and the cell renderers CellRenderer, ViewCellRenderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using CoreGraphics;
using Foundation;
using UIKit;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.iOS
{
    public partial class ListViewRenderer : ViewRenderer<ListView, UITableView>
    {
        INotifyCollectionChanged observed;

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            Observe(null);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new UITableView(CGRect.Empty));
            Control.Source = new ListViewDataSource(e.NewElement);
            Observe(e.NewElement.ItemsSource as INotifyCollectionChanged);
            Control.ReloadData();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                Observe(Element.ItemsSource as INotifyCollectionChanged);
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName || e.PropertyName == ListView.ItemTemplateProperty.PropertyName
                || e.PropertyName == ListView.RowHeightProperty.PropertyName)
                Reload();
        }

        void Observe(INotifyCollectionChanged items)
        {
            if (observed != null) observed.CollectionChanged -= OnItemsChanged;
            observed = items;
            if (observed != null) observed.CollectionChanged += OnItemsChanged;
        }

        /// <summary>
        /// Any change to the collection clears and reloads the whole table in this stub, while
        /// Xamarin.Forms inserts, removes or moves just the rows affected.
        /// </summary>
        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) { Reload(); }

        void Reload()
        {
            if (Control == null) return;
            ((ListViewDataSource)Control.Source).Clear();
            Control.ReloadData();
        }
    }

    // Rows are the ListView's items; each row's Cell comes from ItemTemplate and is shown by its registered cell renderer.
    internal partial class ListViewDataSource : UITableViewSource
    {
        readonly ListView list;
        readonly Dictionary<int, Cell> cells = new Dictionary<int, Cell>();
        List<object> items;

        public ListViewDataSource(ListView list) { this.list = list; }

        List<object> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<object>();
                    // Items are taken as one flat list, so IsGroupingEnabled, group headers and
                    // the list's header and footer are not honoured here, unlike Xamarin.Forms.
                    if (list.ItemsSource != null) foreach (object item in list.ItemsSource) items.Add(item);
                }
                return items;
            }
        }

        public void Clear()
        {
            items = null;
            cells.Clear();
        }

        Cell CellAt(int row)
        {
            Cell cell;
            if (cells.TryGetValue(row, out cell)) return cell;
            return cells[row] = list.CreateCell(Items[row]);
        }

        public override nint RowsInSection(UITableView tableview, nint section) { return Items.Count; }

        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            Cell cell = CellAt((int)indexPath.Row);
            Type type = Registrar.Registered.GetHandlerType(cell.GetType()) ?? typeof(CellRenderer);
            var renderer = (CellRenderer)Activator.CreateInstance(type);
            // Each row gets a new renderer and a null reusable cell, so no table cell is dequeued
            // or reused here, unlike Xamarin.Forms.
            return renderer.GetCell(cell, null, tableView);
        }

        public override nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath)
        {
            // HasUnevenRows and each Cell's Height are ignored in this stub, so every row is
            // RowHeight tall, or 44 when RowHeight is not positive.
            return list.RowHeight > 0 ? list.RowHeight : 44;
        }
    }

    public partial class CellRenderer : IRegisterable
    {
        public virtual UITableViewCell GetCell(Cell item, UITableViewCell reusableCell, UITableView tv)
        {
            UITableViewCell cell = reusableCell ?? new UITableViewCell(UITableViewCellStyle.Default, item.GetType().FullName);
            cell.TextLabel.Text = item.ToString();
            return cell;
        }
    }

    public partial class ViewCellRenderer : CellRenderer
    {
        public override UITableViewCell GetCell(Cell item, UITableViewCell reusableCell, UITableView tv)
        {
            var cell = reusableCell as ViewTableCell ?? new ViewTableCell(item.GetType().FullName);
            cell.ViewCell = (ViewCell)item;
            return cell;
        }

        // A table cell hosting the rendered View of a ViewCell in its ContentView.
        internal partial class ViewTableCell : UITableViewCell
        {
            ViewCell viewCell;
            IVisualElementRenderer renderer;

            public ViewTableCell(string key) : base(UITableViewCellStyle.Default, key) { }

            public ViewCell ViewCell
            {
                get { return viewCell; }
                set
                {
                    viewCell = value;
                    if (renderer != null)
                    {
                        renderer.NativeView.RemoveFromSuperview();
                        renderer.Dispose();
                    }
                    renderer = value.View == null ? null : Platform.CreateRenderer(value.View);
                    if (renderer != null) ContentView.AddSubview(renderer.NativeView);
                }
            }

            public override void LayoutSubviews()
            {
                base.LayoutSubviews();
                if (viewCell != null && viewCell.View != null) viewCell.View.Layout(ContentView.Bounds.ToRectangle());
            }
        }
    }
}
