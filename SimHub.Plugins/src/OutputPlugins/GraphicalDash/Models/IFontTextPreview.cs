namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// An item opts in to editor font previews by implementing this interface.
    /// </summary>
    public interface IFontTextPreview
    {
        /// <summary>
        /// Provide a sample text, to use for displaying font preview in editor
        /// </summary>
        /// <returns>The text to display</returns>
        string GetFontPreviewText();
    }
}
