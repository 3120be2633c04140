/*
 * Thin pass-throughs to System.IO, so that file access can be replaced behind IIoWrapper.
 */
using System.IO;

namespace CydaRel.Tracker.Core.Common
{
    public class IoWrapper : IIoWrapper
    {
        public string PathCombine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public void CreateDirectoryRecursively(string path)
        {
            // Creates any missing parent folders, and does nothing if the folder already exists.
            Directory.CreateDirectory(path);
        }

        /// <summary>Reads the file whole, also while another writer (such as the log) holds it open.</summary>
        public string ReadAllText(string path)
        {
            // FileMode.Open throws when the file is missing rather than creating it.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public void FileWriteAllText(string contents, string path)
        {
            // The arguments are swapped back into File.WriteAllText's path-then-contents order; an
            // existing file is overwritten.
            File.WriteAllText(path, contents);
        }

        public void FileAppendAllText(string path, string contents)
        {
            File.AppendAllText(path, contents);
        }

        public void FileCopy(string sourceFileName, string destFileName)
        {
            // The true argument overwrites an existing destination file instead of throwing.
            File.Copy(sourceFileName, destFileName, true);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public string PathGetTempFileName()
        {
            // This creates an empty file on disk and returns its path, not just a name.
            return Path.GetTempFileName();
        }

        public string PathGetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
    }
}
