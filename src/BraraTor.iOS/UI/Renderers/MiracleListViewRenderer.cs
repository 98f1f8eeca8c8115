/*
 * Renders a MiracleListView as a UITableView with its cell separators hidden, and otherwise relies
 * on ListViewRenderer. Exceptions raised while changing elements or properties are logged as
 * errors instead of being passed to the caller.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using BraraTor.UI.Controls;
using UIKit;
using BraraTor.Logging;

namespace BraraTor.iOS.UI.Renderers
{
	internal class MiracleListViewRenderer : ListViewRenderer
	{
		private static Logger log = Logger.GetInstance ("MiracleListViewRenderer");

		/// <summary>
		/// Holds the attached element and native view; both are cleared when the old element is
		/// detached.
		/// </summary>
		private BraraTor.UI.Controls.MiracleListView lv ;
		private UIView view;

		protected override void OnElementChanged (ElementChangedEventArgs<ListView> e)
		{
			try{
				base.OnElementChanged (e);

				if(e.OldElement != null ){
					lv = null;
					view = null;
				}

				if( e.NewElement != null ){
					lv = e.NewElement as MiracleListView;
					view = NativeView;

					if(Control != null){
						Control.SeparatorStyle = UITableViewCellSeparatorStyle.None;
					}
				}
			} catch(Exception ex){
				log.error ("Error occured in listview renderer", ex);
			}
		}

		protected override void OnElementPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try{
				base.OnElementPropertyChanged (sender, e);
			} catch(Exception ex){
				log.error ("Error occured in listview renderer", ex);
			}
		}
	}
}
