namespace Simhub.Plugins.Motion.Settings
{
    /// <summary>
    /// The per-property change notices the profile calls (one per property it raises).
    /// </summary>
    public partial class MotionEffectsProfile
    {
        /// <summary>
        /// Each helper raises the change notice for exactly the property it is named after. nameof
        /// keeps the raised name in step with the property if it is renamed. Code that changes one
        /// of these values must call the matching helper, or bound views keep showing the old
        /// value.
        /// </summary>
        private void NotifyPropertyActivePreset() => RaisePropertyChanged(this, nameof(ActivePreset));

        private void NotifyPropertyActivePresetCode() => RaisePropertyChanged(this, nameof(ActivePresetCode));

        private void NotifyPropertyCanSaveRevision() => RaisePropertyChanged(this, nameof(CanSaveRevision));

        private void NotifyPropertyCanUndoToLastRevision() => RaisePropertyChanged(this, nameof(CanUndoToLastRevision));

        private void NotifyPropertyFeedbackCapabilities() => RaisePropertyChanged(this, nameof(FeedbackCapabilities));

        private void NotifyPropertyHasChildGains() => RaisePropertyChanged(this, nameof(HasChildGains));

        private void NotifyPropertyHasFocusedEffects() => RaisePropertyChanged(this, nameof(HasFocusedEffects));

        private void NotifyPropertyIsDerivedProfile() => RaisePropertyChanged(this, nameof(IsDerivedProfile));

        private void NotifyPropertyRunningProfileSettings() => RaisePropertyChanged(this, nameof(RunningProfileSettings));

        private void NotifyPropertyShowDefaultPreset() => RaisePropertyChanged(this, nameof(ShowDefaultPreset));

        private void NotifyPropertyTemplateSourcePreviews() => RaisePropertyChanged(this, nameof(TemplateSourcePreviews));

        private void NotifyPropertyTemplateSources() => RaisePropertyChanged(this, nameof(TemplateSources));

    }
}
