/*
 * Dialog for picking a sound card from a list of AudioOutput items. OK stays disabled until
 * SelectedOutput is non-null, which the SelectedOutput property-changed callback checks.
 * Double-clicking a list item selects it and simulates pressing OK. OkAsync, on OK, asks the user
 * to confirm swapping configurations when the chosen output is already in use, and returns false
 * when the user cancels that question.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SimHub.Plugins.Styles;
using System.Threading.Tasks;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.Core;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.UI
{
    /// <summary>
    /// Logique d'interaction pour AddSoundOutputDialog.xaml
    /// </summary>
    public partial class AddSoundOutputDialog : Plugins.UI.SHDialogContentBase
    {

        public static readonly DependencyProperty OutputsProperty =                DependencyProperty.Register(nameof(Outputs),typeof(List<AudioOutput>),typeof(AddSoundOutputDialog),new PropertyMetadata(null));
        public static readonly DependencyProperty BusyOutputsProperty =            DependencyProperty.Register(nameof(BusyOutputs),typeof(List<AudioOutput>),typeof(AddSoundOutputDialog),new PropertyMetadata(null));
        /// <summary>
        /// The changed callback re-evaluates whether OK is enabled each time the selection changes.
        /// </summary>
        public static readonly DependencyProperty SelectedOutputProperty =         DependencyProperty.Register(nameof(SelectedOutput), typeof(AudioOutput), typeof(AddSoundOutputDialog), new PropertyMetadata(null,changed));
       
        public AddSoundOutputDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            // OK starts disabled because no output is selected yet.
            IsOkEnabled = false;
            Title = "Select a sound card";
        }

        public List<AudioOutput> Outputs
        {
            get=>(List<AudioOutput>)GetValue(OutputsProperty);
            set=>SetValue(OutputsProperty,value);
        }
        public List<AudioOutput> BusyOutputs
        {
            get => (List<AudioOutput>)GetValue(BusyOutputsProperty);
            set => SetValue(BusyOutputsProperty, value);
        }

        private static void changed(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            // The property is registered with this dialog as owner, so d is an
            // AddSoundOutputDialog here.
            var dialog = (d as AddSoundOutputDialog);
            dialog.SelectionUpdated();
        }

        private void SelectionUpdated()
        {
           
            IsOkEnabled = SelectedOutput != null;
        }
     
        public AudioOutput SelectedOutput
        {
            get=>(AudioOutput)GetValue(SelectedOutputProperty);
            set=>SetValue(SelectedOutputProperty,value);
        }

        private async void SHListBox_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Takes the AudioOutput from the clicked item's data context rather than from the
            // list's current selection.
            SelectedOutput= (sender as FrameworkElement).GetDataContext<AudioOutput>();
            // The result is set before simulating OK, which still goes through OkAsync and its
            // in-use confirmation.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            await Dialog.SimulateOkAsync();
        }

        public override async Task<bool> OkAsync()
        {
            if(SelectedOutput.IsInUse)
            {
                // Confirming with OK accepts the swap and lets the dialog close with this
                // selection.
                if(await SHMessageBox.Show("This output is already in use, do you want to swap configurations ?","Output already in use",MessageBoxButton.OKCancel,MessageBoxImage.Question)==System.Windows.Forms.DialogResult.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
     
    }
}
