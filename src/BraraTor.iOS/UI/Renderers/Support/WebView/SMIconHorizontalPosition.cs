using System; namespace BraraTor.iOS.UI.Renderers.Support.WebView{using System.Runtime;using System.Collections;public enum SMIconHorizontalPosition{Left,Right}}
