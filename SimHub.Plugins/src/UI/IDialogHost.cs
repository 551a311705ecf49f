/*
 * Dialog host contract with one call, ForceClose, taking no arguments.
 */
namespace SimHub.Plugins.UI
{
    public interface IDialogHost
    {
        void ForceClose();
    }
}
