/*
 * Dialog content for editing the OLED labels, together with the settings model it edits. The key
 * and text handlers hold each TextBox to at most two lines, with per-line limits of 17 or 21
 * characters that match GetRow's truncation in BravitiaMayaris2LedModuleSettings.
 * BravitiaMayaris2ExtraSettings persists centre labels and left and right modes, and each mode
 * owns a PositionLabels list. The JsonIgnore'd Ex getters pad those collections with defaults and
 * renumber Index on every read, and they are what ApplyTexts iterates.
 */
using LanleLio;
using SimHub.Plugins.UI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.BravitiaMayaris2
{
    public partial class OledLabelsEditor : SHDialogContentBase
    {
        public OledLabelsEditor()
        {
            InitializeComponent();
            ShowOk = true;
            Title = "OLED encoders labels";
        }

        public BravitiaMayaris2ExtraSettings BravitiaMayaris2ExtraSettings
        {
            get => (BravitiaMayaris2ExtraSettings)GetValue(BravitiaMayaris2ExtraSettingsProperty);
            set => SetValue(BravitiaMayaris2ExtraSettingsProperty, value);
        }

        public static readonly DependencyProperty BravitiaMayaris2ExtraSettingsProperty = DependencyProperty.Register(nameof(BravitiaMayaris2ExtraSettings), typeof(BravitiaMayaris2ExtraSettings), typeof(OledLabelsEditor), new PropertyMetadata());


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;

            if(textbox.LineCount > 2)
            {
                // Keeps only the first two "\r\n"-separated lines and moves the caret to the end,
                // so "a\r\nb\r\nc" becomes "a\r\nb".
                textbox.Text = string.Join("\r\n",textbox.Text.Split(new[] { "\r\n" }, StringSplitOptions.None).Take(2));
                textbox.CaretIndex = textbox.Text.Length;
            }

        }

        private void TextBox17_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Limiter(sender, e, 17);
        }

        private void TextBox21_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Limiter(sender, e, 21);
        }

        private static void Limiter(object sender, KeyEventArgs e, int maxLineLength)
        {
            var textBox = sender as TextBox;
            // Enter passes through while the box has fewer than two lines. At two or more it is
            // swallowed, and if the caret is on the first line it jumps to the start of the second
            // line instead.
            if (e.Key is Key.Return)
            {
                if (textBox.LineCount >= 2)
                {
                    e.Handled = true;
                    if (textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex) == 0) textBox.CaretIndex = textBox.GetCharacterIndexFromLineIndex(1);
                    return;
                }
                return;
            }
            else if (e.Key is Key.Back or Key.Home or Key.Left or Key.Right or Key.Up or Key.Down or Key.End or Key.Delete)
                return;
            // Navigation and deletion keys returned above, so only other keys reach this length
            // check.
            var idx = textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex);
            // Blocks the key when the caret's line, without its line-break characters, already
            // holds maxLineLength characters and nothing is selected. With limit 17 and a
            // 17-character line, typing is refused; with a selection the key may replace it.
            if (textBox.GetLineText(idx).TrimEnd(new[] { '\r', '\n' }).Length >= maxLineLength && textBox.SelectedText.Length == 0)
            {
                e.Handled = true;
                return;
            }
        }
    }

    public class BravitiaMayaris2ExtraSettings
    {
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<Label> CenterLabelsEx
        {
            get
            {
                // Not serialized. Each read asks SetSize for four entries, with new ones
                // defaulting to "Mode 1" through "Mode 4", then renumbers Index from 1.
                CenterLabels.SetSize(4, (i) => new Label { Content = $"Mode {i + 1}" });
                SetIndexes(CenterLabels);
                return CenterLabels;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<PositionMode> LeftModesEx
        {
            get
            {
                // Same pattern, with three PositionMode entries for each side.
                LeftModes.SetSize(3, (i) => new PositionMode());
                SetIndexes(LeftModes);
                return LeftModes;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<PositionMode> RightModesEx
        {
            get
            {
                RightModes.SetSize(3, (i) => new PositionMode());
                SetIndexes(RightModes);
                return RightModes;
            }
        }

        static ObservableCollection<Label> SetIndexes(ObservableCollection<Label> lb)
        {
            for (int i = 0; i < lb.Count; i++)
            {
                lb[i].Index = i + 1;
            }
            return lb;
        }

        static ObservableCollection<PositionMode> SetIndexes(ObservableCollection<PositionMode> lb)
        {
            for (int i = 0; i < lb.Count; i++)
            {
                lb[i].Index = i + 1;
            }
            return lb;
        }
        /// <summary>
        /// Json.NET stores these get-only collections and, by default, fills the existing instances
        /// on load. Index is rebuilt by the Ex getters rather than saved.
        /// </summary>
        public ObservableCollection<Label> CenterLabels { get; } = new ObservableCollection<Label>();
        public ObservableCollection<PositionMode> LeftModes { get; } = new ObservableCollection<PositionMode>();
        public ObservableCollection<PositionMode> RightModes { get; } = new ObservableCollection<PositionMode>();
    }

    public class Label
    {
        /// <summary>
        /// Position within its collection, counted from 1 and rewritten on each Ex read.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int Index { get; set; }
        public string Content { get; set; }
    }

    public class PositionMode
    {
        [Newtonsoft.Json.JsonIgnore]
        public int Index { get; set; }
        public PositionLabels PositionLabels { get; } = new PositionLabels();
    }

    public class PositionLabels
    {

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<Label> LabelsEx
        {
            get
            {
                // Eight labels per mode, defaulting to "Position 1" through "Position 8".
                // ApplyTexts sends each label's first line as row 1 and its second line as row 2.
                Labels.SetSize(8, (i) => new Label {  Content = $"Position {i + 1}"});
                SetIndexes(Labels);
                return Labels;
            }
        }

        static void SetIndexes(ObservableCollection<Label> lb)
        {
            for (int i = 0; i < lb.Count; i++)
            {
                lb[i].Index = i + 1;
            }
        }

        

        public ObservableCollection<Label> Labels { get; set; } = new ObservableCollection<Label>();
    }

}
