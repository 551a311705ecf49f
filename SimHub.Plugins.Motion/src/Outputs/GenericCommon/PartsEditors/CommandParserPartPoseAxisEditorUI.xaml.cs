/*
 * Code-behind for the pose axis part editor. It holds the model in the EditorModel dependency
 * property and, while loaded, refreshes a byte preview every 100 ms. Each tick builds a part from
 * the model, encodes PreviewValue into bytes and publishes them as hex text and as printable text
 * through the HexPreview and StringPreview properties.
 */
#region
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
#endregion

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    /// <summary>
    /// Interaction logic for CommandParserPartPoseAxisEditorUI.xaml
    /// </summary>
    public partial class CommandParserPartPoseAxisEditorUI : UserControl
    {
        public CommandParserPartPoseAxisEditorUI()
        {
            InitializeComponent();
            // The timer starts on Loaded and stops on Unloaded, so a control taken out of the
            // visual tree stops building parts.
            UpdatePreviewTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            UpdatePreviewTimer.Tick += UpdatePreviewTimer_Tick;
            Loaded += (s, e) =>
            {
                UpdatePreviewTimer.Start();
            };
            Unloaded += (s, e) =>
            {
                UpdatePreviewTimer.Stop();
            };
        }

        private void UpdatePreviewTimer_Tick(object sender, EventArgs e)
        {
            // Only models that support custom endianness get a preview; a null model or the legacy
            // model leaves both previews as they were.
            if (EditorModel?.SupportsCustomEndianness != true) { return; }
            // If no part comes back or it is not a CommandParserPartPoseAxis, the bytes are empty
            // and both previews become empty strings.
            var bytes = (EditorModel?.ToCommandParserPart() as CommandParserPartPoseAxis)?.GetBytesFromValue(PreviewValue) ?? Enumerable.Empty<byte>();
            var arr = bytes.ToArray();
            // For bytes 0x41 and 0x0A the hex text is "41 0A" and the string text is "A." because
            // only bytes 32 to 126 are shown as characters and the rest become dots.
            HexPreview = string.Join(" ", arr.Select(b => b.ToString("X2")));
            StringPreview = new string(arr.Select(b => (b >= 32 && b <= 126) ? (char)b : '.').ToArray());
        }

        public DispatcherTimer UpdatePreviewTimer { get; }

        /// <summary>
        /// Value encoded by the preview; it defaults to 0.
        /// </summary>
        public static readonly DependencyProperty PreviewValueProperty =
            DependencyProperty.Register(nameof(PreviewValue),
                typeof(double), typeof(CommandParserPartPoseAxisEditorUI),
                new PropertyMetadata(default(double)));
        public double PreviewValue
        {
            get { return (double)GetValue(PreviewValueProperty); }
            set { SetValue(PreviewValueProperty, value); }
        }

        public static readonly DependencyProperty HexPreviewProperty =
            DependencyProperty.Register(nameof(HexPreview),
                typeof(string), typeof(CommandParserPartPoseAxisEditorUI),
                new PropertyMetadata(default(string)));
        public string HexPreview
        {
            get { return (string)GetValue(HexPreviewProperty); }
            set { SetValue(HexPreviewProperty, value); }
        }

        public static readonly DependencyProperty StringPreviewProperty =
            DependencyProperty.Register(nameof(StringPreview),
                typeof(string), typeof(CommandParserPartPoseAxisEditorUI),
                new PropertyMetadata(default(string)));
        public string StringPreview
        {
            get { return (string)GetValue(StringPreviewProperty); }
            set { SetValue(StringPreviewProperty, value); }
        }

        public static readonly DependencyProperty EditorModelProperty =
            DependencyProperty.Register(nameof(EditorModel),
                typeof(CommandParserPartPoseAxisEditorModel), typeof(CommandParserPartPoseAxisEditorUI));

        public CommandParserPartPoseAxisEditorModel EditorModel
        {
            get => (CommandParserPartPoseAxisEditorModel)GetValue(EditorModelProperty);
            set => SetValue(EditorModelProperty, value);
        }
    }
}
