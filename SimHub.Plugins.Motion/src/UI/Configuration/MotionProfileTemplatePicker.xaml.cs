/*
 * Builds a dialog for picking a motion profile template from one or more hardware presets, with an
 * optional plain SimHub-defaults entry. The constructor puts into Choices each template whose
 * profile targets the given game family. It sets wording that depends on whether the dialog
 * follows configuration, then preselects the first choice. The primary button copies the list's
 * selection into SelectedChoice and takes the dialog's OK path only when something is selected.
 * Cancel sets a Cancel result and closes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Forms;

using GameReaderCommon;

using SimHub.Plugins.Motion.MotionPresets;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.UI.Configuration
{
    public partial class MotionProfileTemplatePicker : SHDialogContentBase
    {
        public MotionProfileTemplatePicker(
            IEnumerable<MotionHardwarePreset> presets,
            GameFamily targetGameFamily,
            bool allowSimHubDefaults,
            bool postConfiguration)
        {
            // Materialized once because the presets are enumerated twice, once for the names and
            // once for the choices.
            var presetsList = presets.ToList();
            // Uses Name unless it is blank, else PresetName; duplicates are dropped, so two
            // presets named X give "X", while X and Y give "X + Y".
            var presetNames = string.Join(" + ", presetsList
                .Select(preset => string.IsNullOrWhiteSpace(preset.Name) ? preset.PresetName : preset.Name)
                .Distinct());

            IntroductionTitle = postConfiguration
                ? "Recommended profiles for \"" + presetNames + "\""
                : "Start from a manufacturer profile";
            IntroductionDescription = postConfiguration
                ? "Choose a profile to get started. You can find these suggestions again whenever you create a new profile."
                : "Choose a recommended profile for \"" + presetNames + "\" as the basis for your new profile." +
                    (allowSimHubDefaults ? " Or start from the regular SimHub defaults." : string.Empty);
            PrimaryActionLabel = postConfiguration ? "Use this profile" : "Continue";
            CancelActionLabel = postConfiguration ? "Not now" : "Cancel";

            InitializeComponent();
            // The built-in OK and Cancel buttons are hidden; Create_Click and Cancel_Click take
            // their place.
            base.ShowOk = false;
            base.ShowCancel = false;
            Title = postConfiguration ? "Profiles recommended for your platform" : "Create a new motion profile";

            foreach (var preset in presetsList)
            {
                // If no template matches the game family and defaults are not allowed, Choices
                // stays empty and SelectedChoice ends up null.
                foreach (var template in preset.ProfileTemplates.Where(template => template.Profile.TargetGameFamily == targetGameFamily))
                {
                    Choices.Add(new MotionProfileTemplateChoice(preset, template));
                }
            }

            if (allowSimHubDefaults)
            {
                Choices.Add(MotionProfileTemplateChoice.CreateDefault());
            }

            SelectedChoice = Choices.FirstOrDefault();
            ProfilesList.SelectedItem = SelectedChoice;
        }

        public ObservableCollection<MotionProfileTemplateChoice> Choices { get; } =
            new ObservableCollection<MotionProfileTemplateChoice>();

        public string IntroductionTitle { get; }

        public string IntroductionDescription { get; }

        public string PrimaryActionLabel { get; }

        public string CancelActionLabel { get; }

        public MotionProfileTemplateChoice SelectedChoice { get; set; }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // Reads the list's current item, so the user's change in the list wins over the
            // constructor's preselection; with nothing selected the dialog stays open.
            SelectedChoice = ProfilesList.SelectedItem as MotionProfileTemplateChoice;
            if (SelectedChoice != null)
            {
                Dialog.SimulateOk();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }

    public class MotionProfileTemplateChoice
    {
        public MotionProfileTemplateChoice(MotionHardwarePreset preset, MotionProfileTemplate template)
        {
            Preset = preset;
            Template = template;
            Name = template.Profile.Name;
            // With no profile description, the text is built from the preset's brand and name.
            Description = template.Profile.Description ?? "Recommended for " + preset.Brand + " - " + preset.Name;
        }

        /// <summary>
        /// The defaults entry has no preset or template, so Icon yields null through the
        /// null-conditional access.
        /// </summary>
        private MotionProfileTemplateChoice()
        {
            IsSimHubDefault = true;
            Name = "Start from SimHub defaults";
            Description = "Create a regular profile and choose its game and vehicle settings.";
        }

        public MotionHardwarePreset Preset { get; }

        public MotionProfileTemplate Template { get; }

        public bool IsSimHubDefault { get; }

        public BitmapImage Icon
        {
            get { return Preset?.Icon; }
        }

        public string Name { get; }

        public string Description { get; }

        public static MotionProfileTemplateChoice CreateDefault()
        {
            return new MotionProfileTemplateChoice();
        }
    }
}
