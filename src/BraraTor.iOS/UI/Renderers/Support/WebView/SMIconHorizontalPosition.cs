/*
 * Horizontal placement of an icon: left or right side.
 */
namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	public enum SMIconHorizontalPosition
	{
		Left,
		Right
	}
}
