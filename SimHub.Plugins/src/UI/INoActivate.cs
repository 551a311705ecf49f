// Written for SimHub.Plugins: the marker SHDialogContentBase tests (the mapper overlay window implements it); no file declared it.
namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Marks a window that must not take the focus (WS_EX_NOACTIVATE): a dialog closing over it
    /// raises it without activating it.
    /// </summary>
    public interface INoActivate
    {
    }
}
