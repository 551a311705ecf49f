/*
 * Dialog content that edits a StreamDeckButtonInstance and keeps it registered with the Stream
 * Deck plugin under the "editor" key while the dialog is open. Assigning the property registers
 * the instance through OnChanged, and Closed unregisters it with the same key. The handlers paste
 * icon styles from the clipboard, edit the settings builder, export the instance to a .shsdb file,
 * and save it as a named template that the instance then follows.
 */
using Jint.Native;
using Jint.Native.Error;
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub.Plugins.SettingsBuilderModule.UI;
using SimHub.Plugins.StreamDeckButtons.Models;
using SimHub.Plugins.StreamDeckButtons.UI;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using TaltaZa;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// Logique d'interaction pour StreamDeckButtonInstanceEditor.xaml
    /// </summary>
    public partial class StreamDeckButtonInstanceEditor : SHDialogContentBase
    {

        public static readonly DependencyProperty StreamDeckButtonInstanceProperty =
            DependencyProperty.Register("StreamDeckButtonInstance", typeof(StreamDeckButtonInstance), typeof(StreamDeckButtonInstanceEditor), new PropertyMetadata(null, new PropertyChangedCallback(OnChanged)));
        public StreamDeckButtonInstanceEditor()
        {
            InitializeComponent();
            this.Title = "Button editor";
            this.ShowOk = true;
        }

        public StreamDeckButtonInstance StreamDeckButtonInstance
        {
            get { return (StreamDeckButtonInstance)GetValue(StreamDeckButtonInstanceProperty); }
            set { SetValue(StreamDeckButtonInstanceProperty, value); }
        }

        /// <summary>
        /// Unregisters only the instance held at close time, with the same "editor" key used when
        /// it was registered.
        /// </summary>
        public override void Closed()
        {
            PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().UnRegisterButton(this.StreamDeckButtonInstance, "editor", true);
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each time the property takes a new value, that value is registered with a new
            // DummySource under the "editor" key.
            PluginManager.GetInstance().GetPlugin<IStreamDeckPlugin>().RegisterButton(new DummySource(), (d as StreamDeckButtonInstanceEditor).StreamDeckButtonInstance, "editor", true);
        }

        private void PasteStyleFromClipBoard_Click(object sender, RoutedEventArgs e)
        {
            if (Clipboard.ContainsData("shsdiconstyle"))
            {
                string obj = Clipboard.GetData("shsdiconstyle") as string;
                // Writes into the selected state of the instance's own setting, using the same
                // clipboard format that StreamDeckButtonEditorCore copies.
                this.StreamDeckButtonInstance.StreamDeckButtonSetting.SelectedState.ButtonRenderer.IconStyle = JsonConvert.DeserializeObject<IconStyle>(obj);
            }

        }

        private async void EditSettings_Click(object sender, RoutedEventArgs e)
        {
            var editor = new SettingsBuilderEditDialog()
            {
                SettingsBuilder = this.StreamDeckButtonInstance.StreamDeckButtonSetting.SettingsBuilder
            };
            await editor.ShowDialogWindowAsync(this);

        }

        private void exportbutton(object sender, RoutedEventArgs e)
        {
            SHSaveFileDialog dial = new SHSaveFileDialog("SDButton", Environment.SpecialFolder.Personal, new string[] { "SimHub" });
            dial.Filter = "SimHub SD button (*.shsdb)|*.shsdb";
            // ShowDialog returns a nullable bool, so comparing with true writes the file only on
            // confirmation and skips both cancel and null.
            if (dial.ShowDialog() == true)
            {
                this.StreamDeckButtonInstance.ToJsonFile(dial.FileName, false);
            }
        }

        private async void savetemplatebutton(object sender, RoutedEventArgs e)
        {
            TemplateName tn = new TemplateName();
            var res = await tn.ShowDialogAsync(this);
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // The template is saved under the entered name before the instance is switched to
                // it.
                ModelsProvider.Instance.SaveModel(tn.Value, this.StreamDeckButtonInstance);
                // Lowercased to match the id that StreamDeckModelEditDialog looks up with
                // GetModel(tn.Value.ToLower()); for example the name "MyGauge" gives the ModelId
                // "mygauge".
                StreamDeckButtonInstance.ModelId = tn.Value.ToLower();
                // After this the instance is in Template mode and is tied to the model saved just
                // above.
                StreamDeckButtonInstance.InstanceMode = StreamDeckButtonInstanceMode.Template;
            }
        }
    }
}
