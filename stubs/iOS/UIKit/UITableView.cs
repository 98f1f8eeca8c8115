// Stand-in for UIKit.UITableView, UITableViewSource and UITableViewCell (Xamarin.iOS): ReloadData asks the
// source for every row's cell (all rows are visible, stacked as subviews); one stand-in input taps a row.
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace UIKit;

public partial class UITableView : UIScrollView
{
    public UITableView() { }
    public UITableView(CGRect frame) : base(frame) { }
    public UITableView(CGRect frame, UITableViewStyle style) : base(frame) { Style = style; }
    public UITableViewStyle Style { get; }
    public UITableViewCellSeparatorStyle SeparatorStyle { get; set; } = UITableViewCellSeparatorStyle.SingleLine;
    public nfloat RowHeight { get; set; } = 44;
    public UITableViewSource Source { get; set; }
    readonly List<(NSIndexPath path, UITableViewCell cell)> rows = new List<(NSIndexPath, UITableViewCell)>();
    public UITableViewCell[] VisibleCells => rows.ConvertAll(r => r.cell).ToArray();

    public void ReloadData()
    {
        foreach (var r in rows) r.cell.RemoveFromSuperview();
        rows.Clear();
        nfloat y = 0;
        for (nint s = 0; Source != null && s < Source.NumberOfSections(this); s++)
            for (nint i = 0; i < Source.RowsInSection(this, s); i++)
            {
                var path = NSIndexPath.FromRowSection(i, s);
                var cell = Source.GetCell(this, path);
                var h = Source.GetHeightForRow(this, path);
                cell.Frame = new CGRect(0, y, Bounds.Width, h);
                cell.AutoresizingMask = UIViewAutoresizing.FlexibleWidth;
                y += h;
                AddSubview(cell);
                rows.Add((path, cell));
            }
        ContentSize = new CGSize(Bounds.Width, y);
    }

    // Stand-in input: the user taps a row; it becomes the selected one and the source hears of it.
    public void TapRow(nint row, nint section = 0)
    {
        var i = rows.FindIndex(r => r.path.Row == row && r.path.Section == section);
        if (i < 0) return;
        foreach (var r in rows) r.cell.Selected = false;
        rows[i].cell.Selected = true;
        Source.RowSelected(this, rows[i].path);
    }
}

public partial class UITableViewSource : NSObject
{
    public virtual nint NumberOfSections(UITableView tableView) => 1;
    public virtual nint RowsInSection(UITableView tableview, nint section) => 0;
    public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) => null;
    public virtual nfloat GetHeightForRow(UITableView tableView, NSIndexPath indexPath) => tableView.RowHeight;
    public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath) { }
}

public partial class UITableViewCell : UIView
{
    public UITableViewCell() : this(UITableViewCellStyle.Default, (string)null) { }

    /// <summary>
    /// The reuseIdentifier and style are ignored in this stub and cells are never reused; UIKit
    /// keeps the identifier for dequeuing and lays the cell out by its style.
    /// </summary>
    public UITableViewCell(UITableViewCellStyle style, string reuseIdentifier) : base(new CGRect(0, 0, 320, 44))
    {
        ContentView = new UIView(Bounds) { AutoresizingMask = UIViewAutoresizing.FlexibleDimensions };
        AddSubview(ContentView);
        TextLabel = new UILabel();
        ImageView = new UIImageView();
    }

    public UIView ContentView { get; }
    public UILabel TextLabel { get; }
    public UIImageView ImageView { get; }
    public UITableViewCellSelectionStyle SelectionStyle { get; set; } = UITableViewCellSelectionStyle.Default;
    public UIView SelectedBackgroundView { get; set; }
    public bool Selected { get; set; }
    public bool Highlighted { get; set; }
}

public enum UITableViewStyle : long { Plain, Grouped }
public enum UITableViewCellStyle : long { Default, Value1, Value2, Subtitle }
public enum UITableViewCellSelectionStyle : long { None, Blue, Gray, Default }
public enum UITableViewCellSeparatorStyle : long { None, SingleLine, SingleLineEtched }
