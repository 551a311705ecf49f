/*
 * Control for a button instance that follows a saved model. Its one handler looks up the model by
 * the instance's ModelId and opens StreamDeckModelEditDialog on it.
 */
using SimHub.Plugins.StreamDeckButtons.Models;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// Logique d'interaction pour StreamDeckModelInstanceEditor.xaml
    /// </summary>
    public partial class StreamDeckModelInstanceEditor : UserControl
    {
        /// <summary>
        /// Set from outside; editModel_Click reads its ModelId, so it must be assigned before the
        /// button is clicked.
        /// </summary>
        public static readonly DependencyProperty StreamDeckButtonInstanceProperty =
           DependencyProperty.Register("StreamDeckButtonInstance", typeof(StreamDeckButtonInstance), typeof(StreamDeckModelInstanceEditor));

        public StreamDeckModelInstanceEditor()
        {
            InitializeComponent();
        }

        public StreamDeckButtonInstance StreamDeckButtonInstance
        {
            get { return (StreamDeckButtonInstance)GetValue(StreamDeckButtonInstanceProperty); }
            set { SetValue(StreamDeckButtonInstanceProperty, value); }
        }

        private async void editModel_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the ButtonModel and builds its own instance from the model id,
            // rather than taking this control's instance.
            StreamDeckModelEditDialog dial = new StreamDeckModelEditDialog(ModelsProvider.Instance.GetModel(StreamDeckButtonInstance.ModelId));
            // The flags, combined with bitwise OR, make the dialog resizable in both directions,
            // not modal, and not closed by Escape; the await resumes after the dialog closes.
            await dial.ShowDialogAsync(this, DialogOptions.Resizable | DialogOptions.DisableModal | DialogOptions.ResizableWidth | DialogOptions.ResizableHeight | DialogOptions.DoNotCloseOnEscape);
        }
    }
}
