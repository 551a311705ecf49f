namespace SimHub.Plugins.UI
{
    /// <summary>
    /// What the property catalog export writes: every property, or only those in the current view.
    /// </summary>
    internal enum PropertyCatalogExportScope
    {
        CompleteCatalog,
        CurrentPropertyView
    }
}
