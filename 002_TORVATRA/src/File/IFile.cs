/*
 * Puts file and directory access behind one interface, so callers can check, read, write, list and
 * remove files through streams or whole byte arrays. Listing matches every name with "*" unless a
 * pattern is given.
 */
using System.Collections.Generic;
using System.IO;

namespace TORVATRA.File
{
    public interface IFile
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);

        Stream OpenReadFile(string path);

        Stream OpenWriteFile(string path);

        byte[] ReadFile(string path);

        void WriteFile(string path, byte[] data);

        void DeleteFile(string path);

        void CreateDirectory(string path);

        void DeleteDirectory(string path);

        void TouchFile(string path);

        long FileSize(string path);

        IList<string> GetFileNames(string path, string pattern = "*");
    }
}
