namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// Provides sample text for a font preview.
    /// </summary>
    public interface IFontTextPreview
    {
        /// <summary>
        /// Takes only the first used character
        /// </summary>
        string GetFontPreviewText();
    }
}
