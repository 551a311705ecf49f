/*
 * Shows a live preview of the bytes the edited part would produce, as hex and as printable text. A
 * DispatcherTimer runs only while the control is loaded; on each tick it builds a part from
 * EditorModel and gets its bytes, using the owner's settings plus an optional test value for the
 * chosen setting. The setting-name combo box gets its items from the same settings source each
 * time it opens.
 */
using SimHub.Plugins.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TaltaZa.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    /// <summary>
    /// Interaction logic for CommandParserPartSetting2EditorUI.xaml
    /// </summary>
    public partial class CommandParserPartSetting2EditorUI : UserControl
    {
        public static readonly DependencyProperty HexPreviewProperty = DependencyProperty.Register("HexPreview", typeof(string), typeof(CommandParserPartSetting2EditorUI));
        /// <summary>
        /// The test value is used only while OverridePreviewValue is true; its default is 0.0.
        /// </summary>
        public static readonly DependencyProperty PreviewValueOverrideProperty = DependencyProperty.Register("PreviewValueOverride", typeof(double), typeof(CommandParserPartSetting2EditorUI), new PropertyMetadata(0.0));
        public static readonly DependencyProperty OverridePreviewValueProperty = DependencyProperty.Register("OverridePreviewValue", typeof(bool), typeof(CommandParserPartSetting2EditorUI), new PropertyMetadata(false));
        public static readonly DependencyProperty StringPreviewProperty = DependencyProperty.Register("StringPreview", typeof(string), typeof(CommandParserPartSetting2EditorUI));
        public static readonly DependencyProperty EditorModelProperty = DependencyProperty.Register("EditorModel", typeof(CommandParserPartSetting2EditorModel), typeof(CommandParserPartSetting2EditorUI));

        public string HexPreview { get => (string)GetValue(HexPreviewProperty); set => SetValue(HexPreviewProperty, value); }
        public double PreviewValueOverride { get => (double)GetValue(PreviewValueOverrideProperty); set => SetValue(PreviewValueOverrideProperty, value); }
        public bool OverridePreviewValue { get => (bool)GetValue(OverridePreviewValueProperty); set => SetValue(OverridePreviewValueProperty, value); }
        public string StringPreview { get => (string)GetValue(StringPreviewProperty); set => SetValue(StringPreviewProperty, value); }
        public CommandParserPartSetting2EditorModel EditorModel { get => (CommandParserPartSetting2EditorModel)GetValue(EditorModelProperty); set => SetValue(EditorModelProperty, value); }

        /// <summary>
        /// Periodic preview refresh. It is created in the constructor and tied to Loaded and
        /// Unloaded, not started there.
        /// </summary>
        public DispatcherTimer UpdatePreview { get; }

        public CommandParserPartSetting2EditorUI()
        {
            InitializeComponent();

            UpdatePreview = new DispatcherTimer();
            // 0.016 seconds is about 60 ticks a second. Starting on Loaded and stopping on
            // Unloaded keeps the timer from ticking while the control is detached.
            UpdatePreview.Interval = TimeSpan.FromSeconds(0.016);
            UpdatePreview.Tick += UpdatePreview_Tick;

            Loaded += (s, e) => UpdatePreview.Start();
            Unloaded += (s, e) => UpdatePreview.Stop();
        }

        /// <summary>
        /// Rebuilds both previews from scratch on every tick, so edits to the model or to the
        /// settings appear without any change events.
        /// </summary>
        private void UpdatePreview_Tick(object sender, EventArgs e)
        {
            // Any null link falls back to an empty list. ToList makes a separate list, so the
            // override below changes only this preview's copy.
            var settings = EditorModel?.Owner?.SettingsBuilder?.GetProperties()?.ToList() ?? new List<KeyValuePair<string, object>>();
            if (OverridePreviewValue)
            {
                // Settings keys carry a Settings. prefix, so the bare SettingName is prefixed to
                // find its entry. A null SettingName gives just Settings.
                var key = "Settings." + EditorModel?.SettingName;
                var item = settings.FirstOrDefault(p => p.Key == key);
                // FirstOrDefault returns the default pair when no key matches, so only a real
                // match is removed before the test value is added. This leaves a single entry for
                // the key.
                if (!item.Equals(default(KeyValuePair<string, object>)))
                {
                    settings.Remove(item);
                }
                settings.Add(new KeyValuePair<string, object>(key, PreviewValueOverride));
            }


            // The part is rebuilt from the current model state each tick. It is null only when
            // EditorModel is null.
            var generator = EditorModel?.ToCommandParserPart();
            // The context gets a delegate that returns 0.0 for any int, a null second argument,
            // and the prepared settings list.
            var context = new ProtcolContext((int a) => { return 0.0; }, null, settings);
            // When generator is null, the ?. skips the call and its arguments, so
            // EditorModel.Owner is not read; the preview then shows nothing.
            var bytes = generator?.GetBytes(EditorModel.Owner, context) ?? new List<byte>();
            // Each byte becomes two uppercase hex digits separated by spaces, e.g. bytes 0x01 and
            // 0xFF give 01 FF.
            string msg = string.Join(" ", bytes.Select(b => b.ToString("X2")));
            // Only printable ASCII (32 to 126) is shown as itself; other bytes become dots, e.g.
            // 0x41 0x0A gives A.
            string ascii = new string(bytes.Select(b => (b >= 32 && b <= 126) ? (char)b : '.').ToArray());

            HexPreview = msg;
            StringPreview = ascii;
        }

        /// <summary>
        /// The items are rebuilt on each open, so settings added since the last open show up.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var combo = sender as ComboBox;
            // The Settings. prefix is trimmed off each key, giving the bare names that SettingName
            // stores and that the tick handler prefixes again.
            var settings = EditorModel.Owner.SettingsBuilder?.GetProperties()?.Select(i => i.Key.TrimStart("Settings.", System.StringComparison.Ordinal))?.ToList() ?? new List<string>();
            combo.ItemsSource = settings;
        }
    }
}
