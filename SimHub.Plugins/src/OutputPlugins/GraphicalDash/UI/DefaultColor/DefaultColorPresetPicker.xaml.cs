/*
 * A user control that lists default color presets. A click makes a preset active, and Edit or a
 * double-click opens a dialog to change its colors. Drag and drop is passed to the library's
 * default handler only when the target collection is the source collection, so items can only be
 * reordered within the same list. The DefaultColorManager and Settings dependency properties must
 * be set before any click handler runs, because the handlers dereference them directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.UI;
using System.Windows.Media;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.DefaultColor
{
    /// <summary>
    /// Interaction logic for DefaultColorPresetPicker.xaml
    /// </summary>
    public partial class DefaultColorPresetPicker : System.Windows.Controls.UserControl, IDropTarget
    {
        readonly DefaultDropHandler Handler = new DefaultDropHandler();
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Drags that come from a different collection are not passed on, so they get no
            // handling here.
            if (dropInfo.TargetCollection == dropInfo?.DragInfo?.SourceCollection)
                Handler.DragOver(dropInfo);
        }
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (dropInfo.TargetCollection == dropInfo?.DragInfo?.SourceCollection)
                Handler.Drop(dropInfo);
        }
        void IDropTarget.DragEnter(IDropInfo dropInfo)
        {
            if (dropInfo.TargetCollection == dropInfo?.DragInfo?.SourceCollection)
                Handler.DragEnter(dropInfo);
        }
        void IDropTarget.DragLeave(IDropInfo dropInfo)
        {
            if (dropInfo.TargetCollection == dropInfo?.DragInfo?.SourceCollection)
                Handler.DragLeave(dropInfo);
        }

        public DefaultColorPresetPicker()
        {
            InitializeComponent();
        }

        public DefaultColorManager DefaultColorManager
        {
            get { return (DefaultColorManager)GetValue(DefaultColorManagerProperty); }
            set { SetValue(DefaultColorManagerProperty, value); }
        }
        public static readonly System.Windows.DependencyProperty DefaultColorManagerProperty =
DependencyProperty.Register("DefaultColorManager", typeof(DefaultColorManager), typeof(DefaultColorPresetPicker), new PropertyMetadata(null));
        public LedModuleSettings Settings
        {
            get { return (LedModuleSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }
        public static readonly System.Windows.DependencyProperty SettingsProperty =
DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(DefaultColorPresetPicker), new PropertyMetadata(null));
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each button's DataContext is the preset item it was generated for.
            var preset = (sender as FrameworkElement).DataContext as DefaultColorManagerPreset;
            DefaultColorManager.ActivePreset = preset;
        }

        private async void Edit_Click(object sender, RoutedEventArgs e)
        {
            var preset = (sender as FrameworkElement).DataContext as DefaultColorManagerPreset;
            DefaultColorManager.ActivePreset = preset;

            // ForceButtonsLighting stays true for as long as the dialog is open, and is set back
            // to false after it closes, whether the result is OK or not.
            Settings.ForceButtonsLighting = true;

            // A copy of the colors taken before editing, so a cancel can restore them. It is null
            // when the preset has no colors.
            System.Drawing.Color[] oldColors = preset.CurrentColor?.ToArray();
            var editor = new DefaultColorsEditor(DefaultColorManager.DefaultColors, preset.CurrentColor, () => DefaultColorManager.CreateControlEditor());


            // Edits are written into the preset live, before the user confirms. That is why a
            // non-OK result has to restore the snapshot.
            editor.DefaultColorsChanged += (s, e) =>
            {
                ApplyChanges(editor);
            };

            // OK applies the editor's final colors once more. Any other result puts back the
            // colors saved before editing.
            if (await editor.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                ApplyChanges(editor);
            }
            else
            {
                preset.CurrentColor = oldColors;
            }

            Settings.ForceButtonsLighting = false;

            void ApplyChanges(DefaultColorsEditor editor)
            {
                // Converts each editor entry to a System.Drawing color in order, and replaces the
                // preset's array as a whole.
                preset.CurrentColor = editor.Colors.Select(i => i.Color.ToDrawingColor()).ToArray();
            }
        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the edit path, so a double-click also makes the preset active.
            Edit_Click(sender, e);
        }
    }
}
