/*
 * Shows a progress window whose view model holds a Progression value. ShowModal opens it centred
 * over the owner's window and disables that window. It then runs caller-supplied async work with
 * the model. Afterwards it re-enables the owner and closes the progress window.
 */
using PropertyChanged;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : SHMetroWindow
    {
        public static readonly DependencyProperty ProgressWindowModelProperty = DependencyProperty.Register("ProgressWindowModel", typeof(ProgressWindowModel), typeof(ProgressWindow), new PropertyMetadata(null));

        public ProgressWindowModel ProgressWindowModel { get => (ProgressWindowModel)GetValue(ProgressWindowModelProperty); set => SetValue(ProgressWindowModelProperty, value); }
        
        public ProgressWindow()
        {
            InitializeComponent();
            ProgressWindowModel = new ProgressWindowModel();
        }
        
        /// <summary>
        /// The generator gets the window's own model, so setting Progression updates the window.
        /// Exceptions from the task reach the caller after cleanup.
        /// </summary>
        public static async Task ShowModal(FrameworkElement owner, string title, TimeSpan waitTimeDialogShow, Func<ProgressWindowModel,Task> workingTaskGenerator)
        {
            var progressWindow = new ProgressWindow();
            progressWindow.Owner = Window.GetWindow(owner);
            progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var vm = progressWindow.ProgressWindowModel;

            progressWindow.Show();
            // The owner must sit inside a Window, since a null Owner throws here.
            progressWindow.Owner.IsEnabled = false;

            try
            {
                await workingTaskGenerator(vm);
            }
            finally
            {
                // Re-enabling before Close lets the owner take focus back.
                progressWindow.Owner.IsEnabled = true;
                progressWindow.Close();
            }

        }
    }
    /// <summary>
    /// The PropertyChanged weaver adds change notification, so bindings to Progression refresh.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ProgressWindowModel
    {
        public double Progression { get; set; }
    }
}
