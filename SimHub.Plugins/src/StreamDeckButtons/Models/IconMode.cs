/*
 * Icon source, Default or Override; Default is 0, the unset value.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum IconMode
    {
        Default,
        Override
    }
}
