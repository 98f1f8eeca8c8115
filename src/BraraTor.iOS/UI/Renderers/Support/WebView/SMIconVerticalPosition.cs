/*
 * Vertical placement of an icon: top, center or bottom.
 */
namespace BraraTor.iOS.UI.Renderers.Support.WebView
{
	public enum SMIconVerticalPosition
	{
		Top,
		Center,
		Bottom
	}
}
