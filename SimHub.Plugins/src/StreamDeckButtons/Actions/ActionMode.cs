/*
 * Action sources; None is 0, the default, and a computed variant comes last.
 */
namespace SimHub.Plugins.StreamDeckButtons.Actions
{
    public enum ActionMode
    {
        None,

        SimHubAction,

        SimHubInput,

        ControlMapperRole,

        SimHubActionComputed
    }
}
