using System.Collections.Generic;
using System.IO;

// Stand-in for the WelmeLio framework: walks a folder for the files that match a pattern.
namespace WelmeLio.Core.IO.Bulk
{
    public class DirectoryIterator
    {
        public enum FileType
        {
            File
        }

        /// <summary>
        /// One item a matching file, named by its full path; a missing or unreadable folder throws
        /// as Directory.EnumerateFiles does.
        /// </summary>
        public IEnumerable<DirectoryItem> Execute(string directory, FileType fileType, string pattern, bool recursive)
        {
            SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string file in Directory.EnumerateFiles(directory, pattern, option))
            {
                yield return new DirectoryItem(file);
            }
        }
    }
}
