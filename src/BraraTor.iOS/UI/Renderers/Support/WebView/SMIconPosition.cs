namespace BraraTor.iOS.UI.Renderers.Support.WebView {
	using System.Runtime;
	/// <summary>Defines the location the icon using Horizontal and Vertical locations</summary>
	public struct SMIconPosition {
		/// <summary>Represents the Horizontal position of the icon</summary>
		public SMIconHorizontalPosition Horizontal;

		/// <summary>Represents the Vertical position of the icon</summary>
		public SMIconVerticalPosition Vertical;
	}
}
