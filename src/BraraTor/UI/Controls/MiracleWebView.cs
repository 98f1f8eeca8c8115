// BraraTor shared core: a browser view with back/forward, an optional "open outside" bar and HTTP login.
using BraraTor.UI.Theme;
using Xamarin.Forms;

namespace BraraTor.UI.Controls
{
    public class MiracleWebView : View
    {
        /// <summary>
        /// Source is typed UrlWebViewSource, so it takes a URL source and not an HTML string
        /// source.
        /// </summary>
        public static readonly BindableProperty SourceProperty = Bindable.Create<MiracleWebView, UrlWebViewSource>(nameof(Source));
        public static readonly BindableProperty ShowOpenExternalProperty = Bindable.Create<MiracleWebView, bool>(nameof(ShowOpenExternal));
        /// <summary>
        /// The theme colours are read from AppTheme.Current once, when the static fields are
        /// initialised, so a later theme change does not alter these defaults.
        /// </summary>
        public static readonly BindableProperty OpenExternalBackgroundColorProperty =
            Bindable.Create<MiracleWebView, Color>(nameof(OpenExternalBackgroundColor), AppTheme.Current.AccentColor);
        public static readonly BindableProperty OpenExternalTextColorProperty =
            Bindable.Create<MiracleWebView, Color>(nameof(OpenExternalTextColor), AppTheme.Current.AccentTextColor);
        public static readonly BindableProperty OpenExternalMessageProperty =
            Bindable.Create<MiracleWebView, string>(nameof(OpenExternalMessage), "Open in browser");
        public static readonly BindableProperty OpenExternalIconProperty = Bindable.Create<MiracleWebView, ImageSource>(nameof(OpenExternalIcon));

        public UrlWebViewSource Source { get { return (UrlWebViewSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        /// <summary>
        /// The bar is hidden by default because the property defaults to false.
        /// </summary>
        public bool ShowOpenExternal { get { return (bool)GetValue(ShowOpenExternalProperty); } set { SetValue(ShowOpenExternalProperty, value); } }
        public Color OpenExternalBackgroundColor
        {
            get { return (Color)GetValue(OpenExternalBackgroundColorProperty); }
            set { SetValue(OpenExternalBackgroundColorProperty, value); }
        }
        public Color OpenExternalTextColor { get { return (Color)GetValue(OpenExternalTextColorProperty); } set { SetValue(OpenExternalTextColorProperty, value); } }
        public string OpenExternalMessage { get { return (string)GetValue(OpenExternalMessageProperty); } set { SetValue(OpenExternalMessageProperty, value); } }
        public ImageSource OpenExternalIcon { get { return (ImageSource)GetValue(OpenExternalIconProperty); } set { SetValue(OpenExternalIconProperty, value); } }

        // Credentials given to a server that asks; when both are null the stored ones are used.
        public string UserName { get; set; }
        /// <summary>
        /// UserName and Password are plain properties that raise no change notification.
        /// AppController saves credentials per lower-cased host and replaces any earlier entry for
        /// that host.
        /// </summary>
        public string Password { get; set; }
        // Script run on every page once loaded.
        public string AutoLoginCssQalifierScript { get; set; } = "";
    }
}
