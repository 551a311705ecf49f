namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// The properties of a web page item that its setters raise changes for; WebPageItem names them
    /// through expressions over this type (ReflectionHelper&lt;WebPageItemBindings&gt;.GetPropertyName).
    /// </summary>
    public interface WebPageItemBindings
    {
        string StartAddress { get; }

        bool AllowTransparency { get; }

        bool FreezeWhenRunning { get; }

        bool ClickThrough { get; }
    }
}
