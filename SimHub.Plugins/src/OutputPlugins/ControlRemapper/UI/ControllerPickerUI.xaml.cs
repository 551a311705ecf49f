/*
 * Dialog content for choosing one controller from a list; the host supplies AvailableControllers
 * and the choice is held in SelectedDescription, both dependency properties so they take part in
 * WPF binding. The title is fixed and the dialog base is told to show both confirm and cancel
 * buttons.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using SimHub.Plugins.UI;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    /// <summary>
    /// Logique d'interaction pour ControllerPickerUI.xaml
    /// </summary>
    public partial class ControllerPickerUI : SimHub.Plugins.UI.SHDialogContentBase
    {
        public static readonly DependencyProperty AvailableControllersProperty = DependencyProperty.Register("AvailableControllers", typeof(ObservableCollection<ControllerDescription>), typeof(ControllerPickerUI), new PropertyMetadata(null));

        /// <summary>
        /// Starts null, meaning no controller has been chosen yet.
        /// </summary>
        public static readonly DependencyProperty SelectedDescriptionProperty = DependencyProperty.Register("SelectedDescription", typeof(ControllerDescription), typeof(ControllerPickerUI), new PropertyMetadata(null));

        public ControllerPickerUI()
        {
            InitializeComponent();
            // Enables both OK and Cancel on the dialog base so the user can confirm the choice or
            // back out of it.
            ShowOk = true;
            ShowCancel = true;
        }

        public override string Title => "Pick an unmapped controller";

        public ObservableCollection<ControllerDescription> AvailableControllers
        {
            get
            {
                return (ObservableCollection<ControllerDescription>)GetValue(AvailableControllersProperty);
            }
            set
            {
                SetValue(AvailableControllersProperty, value);
            }
        }

        public ControllerDescription SelectedDescription
        {
            get
            {
                return (ControllerDescription)GetValue(SelectedDescriptionProperty);
            }
            set
            {
                SetValue(SelectedDescriptionProperty, value);
            }
        }
    }
}
