/*
 * Stores and reads app files in the iOS sandbox. Each relative name maps to either the Documents
 * folder (public) or its sibling Library folder (private) through GetFilePath, which the other
 * methods call with absolute set to true. SaveText and Save write on a background task and report
 * back through a TaskCompletionSource, so awaiting them rethrows the write exception after it is
 * logged. DeleteFolder also runs in the background but reports failure as false. Loads, existence
 * checks, sizes and file deletion run synchronously on the caller's thread, and a missing file
 * yields an empty string, a null stream, zero or false instead of an exception.
 */
using System;
using BraraTor.Data;
using System.IO;
using BraraTor.Logging;
using System.Threading.Tasks;

namespace BraraTor.iOS.Data
{
    public class FileSystem_iOS : IFileSystem
    {
        private BraraTor.Logging.Logger log = BraraTor.Logging.Logger.GetInstance("FileSystem_iOS");

        public Task<bool> SaveText(string filename, string text)
        {
            var tcs = new TaskCompletionSource<bool>();
            // isPublic is passed as false, so text goes to Library unless the name itself carries
            // a Documents prefix, which GetFilePath honours.
            var filePath = GetFilePath(filename, false, true);

            // The completion source is settled inside the started task, so the returned task
            // completes only after the write has finished or failed.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    File.WriteAllText(filePath, text);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    log.error("Error saving file", ex);
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }

        public string LoadText(string filename)
        {
            var filePath = GetFilePath(filename, false, true);
            if (File.Exists(filePath))
                return File.ReadAllText(filePath);
            
            // A missing file and an empty file look the same to callers.
            return "";
        }

        public Task<bool> Save(string filename, Stream stream, bool isPublic = false)
        {
            var tcs = new TaskCompletionSource<bool>();
            var filePath = GetFilePath(filename, isPublic, true);

            Task.Factory.StartNew(() => { 
                try 
                {
                    // The parent directory is created first, so a name such as "images/a.png"
                    // works without the caller creating "images".
                    var path = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    using FileStream outputStream = File.Open(filePath, FileMode.Create); 
                    // File.Open with FileMode.Create truncates any existing file. The copy reads
                    // from the source stream's current position in 1024-byte chunks until Read
                    // returns 0. The source is neither rewound nor disposed here, so the caller
                    // still owns it.
                    int read = -1; 
                    Byte[] buffer = new Byte[1024]; 

                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) 
                        outputStream.Write(buffer, 0, read); 

                    // Closing explicitly flushes the file and releases the handle before SetResult
                    // lets awaiting code continue, instead of waiting for the using declaration at
                    // the end of the block.
                    outputStream.Close(); 
                    buffer = null;
                    tcs.SetResult(true);
            } 
                catch (Exception ex) {
                    log.error("Error saving file", ex);
                    tcs.SetException(ex);
                } 
            });

            return tcs.Task;
        }

        public Stream Load(string filename, bool isPublic = false)
        {
            return OpenRead(filename, isPublic);
        }

        public string GetFilePath(string filename, bool isPublic = false, bool absolute = false)
        {
            // Backslashes are normalised first so that Windows-style names still match the
            // "/Documents/" and "/Library/" checks below.
            filename = filename.Replace("\\", "/");
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            // Library is taken as a sibling of Documents: the parent of the Personal folder plus
            // "Library".
            string library = Path.Combine(Path.GetDirectoryName(documents), "Library"); // Library folder

            // A name that already contains one of the folders overrides the isPublic argument.
            if (filename.Contains("/Documents/") || filename.Contains("/Library/"))
            {
                // When both folders appear, whichever occurs later wins. When only one appears,
                // the other's index is -1. For example, "/var/app/Documents/notes/a.txt" gives
                // true and becomes "notes/a.txt", because 11 is the length of "/Documents/".
                isPublic = filename.LastIndexOf("/Library/") <= filename.LastIndexOf("/Documents/");
                if (isPublic)
                {
                    filename = filename.Substring(filename.LastIndexOf("/Documents/") + 11);
                }
                else if (filename.Contains("/Library/"))
                {
                    // 9 is the length of "/Library/", so ".../Library/db/x.db" becomes "db/x.db".
                    filename = filename.Substring(filename.LastIndexOf("/Library/") + 9);
                }
            }
            else if (filename.StartsWith("Documents/") || filename.StartsWith("Library/"))
            {
                isPublic = filename.StartsWith("Documents/");
                if (isPublic)
                {
                    filename = filename.Substring(10);
                }
                else
                {
                    filename = filename.Substring(8);
                }   
            }

            // When the name carried no folder, the isPublic argument decides.
            String root = isPublic ? documents : library;
            if (absolute)
            {
                return Path.Combine(root, filename);
            }
            else
            {
                // Non-absolute results keep only the root's last segment, for example
                // "Documents/notes/a.txt".
                return Path.Combine(Path.GetFileName(root), filename);
            }
        }

        /// <summary>
        /// Explicit interface implementation, callable only through an IFileSystem reference.
        /// </summary>
        bool IFileSystem.FileExists(string filename, bool isPublic)
        {
            var filePath = GetFilePath(filename, isPublic, true);
            return File.Exists(filePath);
        }

        public bool DeleteFile(string filename, bool isPublic = false)
        {
            var filePath = GetFilePath(filename, isPublic, true);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                return true;
            }
            return false;
        }

        public long GetFileSize(string fileName, bool isPublic = false)
        {
            // Returns 0 for a missing file or on any error. Errors go to the console, not to the
            // logger.
            long fileSize = 0;
            try
            {
                var filePath = GetFilePath(fileName, isPublic, true);
                if (File.Exists(filePath))
                {
                    var f = new FileInfo(filePath);
                    fileSize = f.Length;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in getting file size on iOS. Exception: " + ex);
            }
            return fileSize;
        }

        /// <summary>
        /// Load delegates here. The caller owns and must dispose the returned stream, which is null
        /// when the file is absent.
        /// </summary>
        public Stream OpenRead(string filename, bool isPublic = false)
        {
            var filePath = GetFilePath(filename, isPublic, true);
            if (File.Exists(filePath))
                return File.OpenRead(filePath);

            else return null;
        }

        /// <summary>
        /// Unlike Save, this does not create missing parent directories. FileMode.Create truncates
        /// an existing file.
        /// </summary>
        public Stream OpenWrite(string filename, bool isPublic = false)
        {
            var filePath = GetFilePath(filename, isPublic, true);
            return File.Open(filePath, FileMode.Create);
        }

        /// <summary>
        /// Deletes recursively. A folder that does not exist counts as success. Exceptions are
        /// logged and turned into false instead of faulting the task.
        /// </summary>
        public async Task<bool> DeleteFolder(string folderName, bool isPublic = false)
        {
            var task = Task.Run(() =>
            {
                try
                {
                    var filePath = GetFilePath(folderName, isPublic, true);
                    if (Directory.Exists(filePath))
                        Directory.Delete(filePath, true);

                    return true;
                }
                catch (Exception ex)
                {
                    log.error("Error deleting folder", ex);
                    return false;
                }
            });

            return await task;
        }
    }
}
