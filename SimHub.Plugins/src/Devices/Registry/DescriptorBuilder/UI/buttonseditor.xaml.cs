/*
 * Runtime editor for the buttons of a descriptor-based device. The constructor takes the device's
 * DescriptorContent. SetContext then attaches a RunTimeContext to each logical button that has an
 * LED model at the same position.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.UI
{
    using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using TaltaZa.Extensions;

    /// <summary>
    /// Logique d'interaction pour ButtonsEditorRunTime.xaml
    /// </summary>
    public partial class ButtonsEditorRunTime : UserControl, IDefaultColorsEditor
    {
        #region properties
        public static readonly DependencyProperty DescriptorContentProperty =
            DependencyProperty.Register("DescriptorContent", typeof(DescriptorContent), typeof(ButtonsEditorRunTime));

        private IDescriptorBasedDevice descriptor;

        #endregion

        #region structors
        internal ButtonsEditorRunTime(IDescriptorBasedDevice descriptor)
        {
            InitializeComponent();
            DescriptorContent = descriptor.GetDescriptorContent();
            this.descriptor = descriptor;
        }
        #endregion

        public DescriptorContent DescriptorContent
        {
            get => (DescriptorContent)GetValue(DescriptorContentProperty);
            set => SetValue(DescriptorContentProperty, value);
        }

        /// <summary>
        /// Pairs models with logical buttons by position. For example, with 4 models and 3 buttons,
        /// buttons 0 to 2 get models 0 to 2 and colors 0 to 2, and model 3 is skipped.
        /// defaultcolors needs an entry for every index that has a button, or the indexing throws.
        /// Each context also holds the full model list and the full color array.
        /// </summary>
        public void SetContext(List<DefaultLedModel> model, System.Drawing.Color[] defaultcolors)
        {
            var index = 0;
            foreach (var i in model)
            {
                // When no button is returned for this index, the model is skipped, but index still
                // advances so later models keep their positions.
                var logicalButton = this.DescriptorContent.LedsFeature.LogicalButtonsSection.Items.ItemAtIndexOrDefault(index);

                if (logicalButton != null)
                {
                    logicalButton.RunTimeContext = new LEDS.RunTimeContext
                    {
                        DefaultLedModel = i,
                        LedModels = model,
                        DefaultColors = defaultcolors,
                        DefaultColor = defaultcolors[index]
                    };
                }
                index++;
            }
        }
    }
}
