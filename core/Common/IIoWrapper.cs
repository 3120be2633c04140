namespace CydaRel.Tracker.Core.Common
{
    /// <summary>
    /// File system access. Note the argument orders: FileWriteAllText takes the contents first,
    /// FileAppendAllText takes the path first; the callers rely on both.
    /// </summary>
    public interface IIoWrapper
    {
        string PathCombine(string path1, string path2);
        void CreateDirectoryRecursively(string path);
        string ReadAllText(string path);
        void FileWriteAllText(string contents, string path);
        void FileAppendAllText(string path, string contents);
        void FileCopy(string sourceFileName, string destFileName);
        bool FileExists(string path);
        string PathGetTempFileName();
        string PathGetFileNameWithoutExtension(string path);
    }
}
