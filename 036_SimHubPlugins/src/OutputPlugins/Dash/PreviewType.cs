namespace SimHub.Plugins.OutputPlugins.Dash
{
    public enum PreviewType
    {
        SevSeg,
        LCD,
        Text
    }
}
