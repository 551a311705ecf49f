namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Names of the screen settings' properties, as the settings notify their changes (OnPropertyChanged).
    /// </summary>
    internal static class PropertyNames
    {
        public const string BrightnessSteps = nameof(BrightnessSteps);
        public const string RevisionIds = nameof(RevisionIds);
        public const string SubFamilyId = nameof(SubFamilyId);
    }
}
