// Stand-in for MobileCoreServices.UTType (Xamarin.iOS): the uniform type identifiers.
namespace MobileCoreServices
{
    public static partial class UTType
    {
        public const string UTF8PlainText = "public.utf8-plain-text";
        public const string PlainText = "public.plain-text";
        public const string RTF = "public.rtf";
        public const string PNG = "public.png";
        public const string Text = "public.text";
        public const string PDF = "com.adobe.pdf";
        public const string Image = "public.image";
        public const string Audio = "public.audio";
    }
}
