// Stand-in for the WelmeLio framework: an item known by its name.
namespace WelmeLio.Core.Collections.Interfaces
{
    /// <summary>
    /// Anything that is known by a name.
    /// </summary>
    public interface INamedItem
    {
        string Name { get; }
    }
}
