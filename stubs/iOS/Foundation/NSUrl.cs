// Stand-in for Foundation.NSUrl (Xamarin.iOS) over System.Uri; relative URLs keep their text.
using System;

namespace Foundation
{
    public partial class NSUrl : NSObject
    {
        readonly string text;
        readonly Uri uri;

        public NSUrl(string urlString)
        {
            if (urlString == null || urlString.Contains(" "))
                throw new ArgumentException("Could not initialize an instance of the type 'Foundation.NSUrl': the native 'initWithString:' method returned nil.");
            text = urlString;
            Uri.TryCreate(urlString, UriKind.Absolute, out uri);
        }

        public static NSUrl FromString(string s) => s == null || s.Contains(" ") ? null : new NSUrl(s);

        public static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);

        public string AbsoluteString => text;

        public string Scheme => uri?.Scheme;

        public string Host => uri == null || uri.Host == "" ? null : uri.Host;

        public string Path => uri == null ? text : uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath);

        public bool IsFileUrl => uri != null && uri.IsFile;

        /// <summary>
        /// Any file URL counts as granted here, whereas iOS grants access only to security-scoped
        /// URLs, such as document-picker results.
        /// </summary>
        public bool StartAccessingSecurityScopedResource() => IsFileUrl;

        public void StopAccessingSecurityScopedResource() { }

        public void RemoveAllCachedResourceValues() { }

        public override string Description => text;
    }
}
