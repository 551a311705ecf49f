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
