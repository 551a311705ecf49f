/*
 * Shows live previews of what an actuator position part produces for a sample input. A
 * DispatcherTimer ticks every 100 ms while the control is loaded. Each tick asks EditorModel for a
 * fresh part and writes three previews into dependency properties: the transformed value, the
 * encoded bytes as hex, and those bytes as printable ASCII. Because the control polls, edits to
 * the model appear in the previews without any subscription to the model's change events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    public partial class CommandParserPartActuatorPositionEditorUI : UserControl
    {
        public CommandParserPartActuatorPositionEditorUI()
        {
            this.InitializeComponent();
            this.UpdatePreviewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            this.UpdatePreviewTimer.Tick += this.UpdatePreviewTimer_Tick;
            // Starting on Loaded and stopping on Unloaded limits ticks to the time the control is
            // shown; a reloaded control restarts the same timer instance.
            this.Loaded += (s, e) => this.UpdatePreviewTimer.Start();
            this.Unloaded += (s, e) => this.UpdatePreviewTimer.Stop();
        }

        private void UpdatePreviewTimer_Tick(object sender, System.EventArgs e)
        {
            // With no EditorModel, or a part of another type, part is null and all three previews
            // become empty strings.
            var part = this.EditorModel?.ToCommandParserPart() as CommandParserPartActuatorPosition;

            // Formats with at most three decimals and a dot separator in every culture, so
            // 1234.56789 becomes "1234.568" and 2.5 becomes "2.5".
            this.TransformedValuePreview =
                part?.GetTransformedValue(this.PreviewValue).ToString("0.###",
                    System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
            var buffer = (part?.GetBytesFromValue(this.PreviewValue) ?? Enumerable.Empty<byte>()).ToArray();

            // Two uppercase hex digits per byte, separated by spaces, so bytes 0x41 and 0x0A give
            // "41 0A".
            this.HexPreview = string.Join(
                " ",
                buffer
                    .Select(b => b.ToString("X2"))
            );

            // Bytes 32 to 126 become their ASCII character and every other byte becomes a dot, so
            // 0x41 0x0A shows as "A."; an empty buffer gives an empty string.
            this.StringPreview = new string(buffer
                .Select(b => b >= 32 && b <= 126 ? (char)b : '.') //allow only printable ascii chars
                .ToArray());
        }

        public DispatcherTimer UpdatePreviewTimer { get; }

        /// <summary>
        /// The sample input fed to the part on every tick; it defaults to 0.
        /// </summary>
        public double PreviewValue
        {
            get => (double)this.GetValue(PreviewValueProperty);
            set => this.SetValue(PreviewValueProperty, value);
        }

        public string TransformedValuePreview
        {
            get => (string)this.GetValue(TransformedValuePreviewProperty);
            set => this.SetValue(TransformedValuePreviewProperty, value);
        }

        public string HexPreview
        {
            get => (string)this.GetValue(HexPreviewProperty);
            set => this.SetValue(HexPreviewProperty, value);
        }

        public string StringPreview
        {
            get => (string)this.GetValue(StringPreviewProperty);
            set => this.SetValue(StringPreviewProperty, value);
        }

        /// <summary>
        /// Set by the model's EditControl; while it is null the previews stay empty.
        /// </summary>
        public CommandParserPartActuatorPositionEditorModel EditorModel
        {
            get => (CommandParserPartActuatorPositionEditorModel)this.GetValue(EditorModelProperty);
            set => this.SetValue(EditorModelProperty, value);
        }

        public static readonly DependencyProperty PreviewValueProperty =
            DependencyProperty.Register(nameof(PreviewValue), typeof(double),
                typeof(CommandParserPartActuatorPositionEditorUI),
                new PropertyMetadata(default(double)));

        public static readonly DependencyProperty TransformedValuePreviewProperty =
            DependencyProperty.Register(nameof(TransformedValuePreview), typeof(string),
                typeof(CommandParserPartActuatorPositionEditorUI), new PropertyMetadata(null));

        public static readonly DependencyProperty HexPreviewProperty =
            DependencyProperty.Register(nameof(HexPreview), typeof(string),
                typeof(CommandParserPartActuatorPositionEditorUI), new PropertyMetadata(null));

        public static readonly DependencyProperty StringPreviewProperty =
            DependencyProperty.Register(nameof(StringPreview), typeof(string),
                typeof(CommandParserPartActuatorPositionEditorUI), new PropertyMetadata(null));

        public static readonly DependencyProperty EditorModelProperty =
            DependencyProperty.Register(nameof(EditorModel),
                typeof(CommandParserPartActuatorPositionEditorModel),
                typeof(CommandParserPartActuatorPositionEditorUI), new PropertyMetadata(null));
    }
}
