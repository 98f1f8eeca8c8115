// BraraTor shared core: the app's user-facing strings.
namespace BraraTor.Localization
{
    /// <summary>
    /// These are const fields, so their values are compiled into the code that uses them, and any
    /// assembly that reads one must be rebuilt when a value changes.
    /// </summary>
    public static class Strings
    {
        public const string file_upload_unsupported_filetype_title = "Unsupported file type";
        public const string file_upload_unsupported_filetype_message = "This type of file cannot be uploaded. Please choose a document, an image or an audio file.";
        public const string fileUploaderLimitTitle = "File too large";
        /// <summary>
        /// This is a composite format string: {0} takes the size limit in megabytes through
        /// string.Format.
        /// </summary>
        public const string fileUploaderLimitMessage = "The file must be smaller than {0} MB.";
        public const string contact_save_title = "Contact";
        public const string contact_save_success = "The contact was saved.";
        public const string contact_save_fail = "The contact was not saved.";
    }
}
