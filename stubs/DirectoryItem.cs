using WelmeLio.Core.Collections.Interfaces;

// Stand-in for the WelmeLio framework: one file found by DirectoryIterator.
namespace WelmeLio.Core.IO.Bulk
{
    /// <summary>
    /// Name is the file's full path.
    /// </summary>
    public class DirectoryItem : INamedItem
    {
        public DirectoryItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
