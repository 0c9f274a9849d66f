// Stand-in for the WelmeLio framework: what a running action asks whether it should go on.
namespace WelmeLio.Core.Architecture.Interface
{
    /// <summary>
    /// Running turns false when the action has been asked to stop.
    /// </summary>
    public interface IMonitor
    {
        bool Running { get; }
    }
}
