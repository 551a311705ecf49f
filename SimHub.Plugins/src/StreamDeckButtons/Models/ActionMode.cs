/*
 * Default or Override action; a separate enum from the Actions namespace one of the same name.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum ActionMode
    {
        Default,
        Override
    }
}
