/*
 * Code-behind for a control that edits one StreamDeckButtonSetting, bound through the
 * StreamDeckButtonSetting dependency property. Button handlers change that setting's States list
 * directly, move the selected state's IconStyle through the clipboard as JSON under the
 * "shsdiconstyle" format, and open a dialog on the setting's SettingsBuilder. Every handler reads
 * the property when it runs, so it must be set before any button is clicked.
 */
using Jint.Native;
using Jint.Native.Error;
using SimHub.Plugins.SettingsBuilderModule.UI;
using SimHub.Plugins.StreamDeckButtons.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using TaltaZa;

namespace SimHub.Plugins.StreamDeckButtons
{
    /// <summary>
    /// Logique d'interaction pour StreamDeckButtonEditorCore.xaml
    /// </summary>
    public partial class StreamDeckButtonEditorCore : UserControl
    {
        /// <summary>
        /// Registered with no default metadata, so the value stays null until the XAML or the host
        /// assigns a setting.
        /// </summary>
        public static readonly DependencyProperty StreamDeckButtonSettingProperty =
            DependencyProperty.Register("StreamDeckButtonSetting", typeof(StreamDeckButtonSetting), typeof(StreamDeckButtonEditorCore));

        public StreamDeckButtonEditorCore()
        {
            InitializeComponent();
        }

        public StreamDeckButtonSetting StreamDeckButtonSetting
        {
            get { return (StreamDeckButtonSetting)GetValue(StreamDeckButtonSettingProperty); }
            set { SetValue(StreamDeckButtonSettingProperty, value); }
        }

        private void AddButtonState_Click(object sender, RoutedEventArgs e)
        {
            StreamDeckButtonSetting.AddNewState();
        }

        private void CopyStyleFromDefault_Click(object sender, RoutedEventArgs e)
        {

            // Assigns the result of JsonCloneSimple on the default state's style, not the
            // default's own IconStyle object, so the two states do not hold the same reference.
            StreamDeckButtonSetting.SelectedState.ButtonRenderer.IconStyle = StreamDeckButtonSetting.DefaultState.ButtonRenderer.IconStyle.JsonCloneSimple();
        }

        private void CopyStyleToClipBoard_Click(object sender, RoutedEventArgs e)
        {
            // Stores the style as a JSON string under a custom format name, which
            // PasteStyleFromClipBoard_Click here and in StreamDeckButtonInstanceEditor read back.
            Clipboard.SetData("shsdiconstyle", StreamDeckButtonSetting.SelectedState.ButtonRenderer.IconStyle.ToJson(false));


        }

        private void deleteProfile_Click(object sender, RoutedEventArgs e)
        {
            // The state comes from the clicked element's data context, so each row of the state
            // list removes its own item.
            StreamDeckButtonState state = (sender as FrameworkElement).GetDataContext<StreamDeckButtonState>();
            StreamDeckButtonSetting.States.Remove(state);
        }

        private void duplicateState_Click(object sender, RoutedEventArgs e)
        {
            StreamDeckButtonState state = (sender as FrameworkElement).GetDataContext<StreamDeckButtonState>();
            int idx = StreamDeckButtonSetting.States.IndexOf(state);
            StreamDeckButtonState newState = state.JsonCloneSimple();
            // Built from DisplayStateTitle rather than StateTitle, so the copy gets a readable
            // name even when the source's StateTitle is not what is shown.
            newState.StateTitle = state.DisplayStateTitle + " Copy";
            // Inserts right after the source state: with states at 0, 1 and 2, duplicating index 1
            // puts the copy at 2 and moves the old index 2 to 3.
            StreamDeckButtonSetting.States.Insert(idx + 1, newState);
        }

        private void PasteStyleFromClipBoard_Click(object sender, RoutedEventArgs e)
        {
            // Only text placed under the "shsdiconstyle" format is pasted; other clipboard content
            // is ignored.
            if (Clipboard.ContainsData("shsdiconstyle"))
            {
                string obj = Clipboard.GetData("shsdiconstyle") as string;
                StreamDeckButtonSetting.SelectedState.ButtonRenderer.IconStyle = JsonConvert.DeserializeObject<IconStyle>(obj);
            }

        }

        private async void EditSettings_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is given the setting's own SettingsBuilder object, not a copy, and is
            // awaited so the handler resumes after it closes.
            var editor = new SettingsBuilderEditDialog()
            {
                SettingsBuilder = this.StreamDeckButtonSetting.SettingsBuilder
            };
            await editor.ShowDialogWindowAsync(this);
        }

    }
}
