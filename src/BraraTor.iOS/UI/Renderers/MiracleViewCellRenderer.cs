/*
 * Keeps the default selection highlight on list cells but paints the selected background with the
 * app theme's list selector colour; each cell handed out, reused or new, gets a new background
 * view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using UIKit;
using Foundation;
using BraraTor.UI.Controls;
using BraraTor.iOS.UI.Renderers;
using BraraTor.UI.Theme;

[assembly: ExportRenderer(typeof(MiracleViewCell), typeof(MiracleViewCellRenderer))]
namespace BraraTor.iOS.UI.Renderers
{
    public class MiracleViewCellRenderer : ViewCellRenderer
    {
        public override UITableViewCell GetCell(Cell item, UITableViewCell reusableCell, UITableView tv)
        {
            var nativeCell = base.GetCell(item, reusableCell, tv);
            nativeCell.SelectionStyle = UITableViewCellSelectionStyle.Default;

            nativeCell.SelectedBackgroundView = new UIView
            {
                BackgroundColor = AppTheme.Current.ListViewSelectorColor.ToUIColor()
            };
            return nativeCell;
        }
    }
}
