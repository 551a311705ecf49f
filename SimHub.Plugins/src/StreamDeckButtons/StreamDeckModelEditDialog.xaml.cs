/*
 * Dialog for editing a saved ButtonModel through a working StreamDeckButtonInstance built from
 * that model. The model constructor loads the instance by model id and registers it with the
 * Stream Deck plugin under the "StreamDeckModelEditDialog" key, and Closed unregisters it under
 * the same key. Save writes the instance back over the current model after confirmation. Save As
 * stores it under a new name and then retargets the dialog to that model.
 */
using SimHub.Plugins.StreamDeckButtons.Models;
using SimHub.Plugins.StreamDeckButtons.UI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// Logique d'interaction pour StreamDeckModelEditDialog.xaml
    /// </summary>
    public partial class StreamDeckModelEditDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty StreamDeckButtonInstanceProperty =
           DependencyProperty.Register("StreamDeckButtonInstance", typeof(StreamDeckButtonInstance), typeof(StreamDeckModelEditDialog));
        /// <summary>
        /// The parameterless constructor neither loads nor registers an instance; only the
        /// ButtonModel overload does.
        /// </summary>
        public StreamDeckModelEditDialog()
        {
            InitializeComponent();
        }

        public override void Closed()
        {
            base.Closed();
            PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().UnRegisterButton(this.StreamDeckButtonInstance, "StreamDeckModelEditDialog", true);
        }

        public StreamDeckModelEditDialog(ButtonModel model) : this()
        {
            // Must run before GetModelInstance, which reads Model.Id.
            SetModel(model);
            StreamDeckButtonInstance = ModelsProvider.Instance.GetModelInstance(Model.Id);
            PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().RegisterButton(new DummySource(), StreamDeckButtonInstance, "StreamDeckModelEditDialog", true);
        }

        void SetModel(ButtonModel model)
        {
            Model = model;
            Title = Model.Name;
        }

        public StreamDeckButtonInstance StreamDeckButtonInstance
        {
            get { return (StreamDeckButtonInstance)GetValue(StreamDeckButtonInstanceProperty); }
            set { SetValue(StreamDeckButtonInstanceProperty, value); }
        }

        public ButtonModel Model { get; set; }


        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation, since saving a model affects every button that uses it.
            var res = await SHMessageBox.Show("Are you sure to want to save this model ? All buttons using it will be updated.", "Save", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == System.Windows.Forms.DialogResult.Yes)
            {
                ModelsProvider.Instance.SaveModel(this.Model, this.StreamDeckButtonInstance);
            }
        }

        private async void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            TemplateName tn = new TemplateName();
            var res = await tn.ShowDialogAsync(this);
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                ModelsProvider.Instance.SaveModel(tn.Value, this.StreamDeckButtonInstance);
                // Reloads the model by its lowercased name, so the title changes and later Save
                // clicks overwrite the new model instead of the one first opened.
                SetModel(ModelsProvider.Instance.GetModel(tn.Value.ToLower()));
            }
        }
    }
}
