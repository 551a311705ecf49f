/*
 * A user control that shows a preview of one preset's colors, using an editor control created by
 * the manager. Setting Manager or Preset rebuilds the preview, and so does the preset's
 * CurrentColorChanged event, which is subscribed weakly. Each rebuild pads the preset's colors up
 * to the manager's default count, wraps them in models without text, and puts a new editor into
 * PreviewContent. IsActivePreset is only stored here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System.Collections.ObjectModel;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI.DefaultColor
{
    /// <summary>
    /// Interaction logic for DefaultColorPresetPreview.xaml
    /// </summary>
    public partial class DefaultColorPresetPreview : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Manager and Preset share one change callback, so setting either one rebuilds the
        /// preview.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ManagerProperty =
            DependencyProperty.Register(nameof(Manager), typeof(DefaultColorManager), typeof(DefaultColorPresetPreview), new PropertyMetadata(null, OnManagerOrPresetChanged));
        public static readonly System.Windows.DependencyProperty PresetProperty =
            DependencyProperty.Register(nameof(Preset), typeof(DefaultColorManagerPreset), typeof(DefaultColorPresetPreview), new PropertyMetadata(null, OnManagerOrPresetChanged));
        public static readonly System.Windows.DependencyProperty IsActivePresetProperty =
            DependencyProperty.Register(nameof(IsActivePreset), typeof(bool), typeof(DefaultColorPresetPreview), new PropertyMetadata(false));
        public static readonly System.Windows.DependencyProperty PreviewContentProperty =
            DependencyProperty.Register(nameof(PreviewContent), typeof(object), typeof(DefaultColorPresetPreview), new PropertyMetadata(null));

        public DefaultColorPresetPreview()
        {
            InitializeComponent();
        }
        public DefaultColorManager Manager
        {
            get { return (DefaultColorManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }
        public bool IsActivePreset
        {
            get { return (bool)GetValue(IsActivePresetProperty); }
            set { SetValue(IsActivePresetProperty, value); }
        }
        public DefaultColorManagerPreset Preset
        {
            get { return (DefaultColorManagerPreset)GetValue(PresetProperty); }
            set { SetValue(PresetProperty, value); }
        }
        static void OnManagerOrPresetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DefaultColorPresetPreview).UpdatePreview();
        }
        void UpdatePreview()
        {
            // Nothing happens until both are non-null, so the order in which bindings set them
            // does not matter.
            if (Manager != null && Preset != null)
            {
                // Pads with white one entry at a time and writes each result back to the preset.
                // For example, 3 preset colors against 5 defaults gets 2 whites appended. An array
                // that is already longer is left as it is.
                while (Preset.CurrentColor.Length < Manager.DefaultColors.Length)
                {
                    var colors = Preset.CurrentColor.ToList();
                    colors.Add(System.Drawing.Color.White);
                    Preset.CurrentColor = colors.ToArray();
                }

                // Every preset color becomes a model with ShowText off, including any colors
                // beyond the manager's default count.
                var defaultColors = new ObservableCollection<DefaultLedModel>(Preset.CurrentColor.Select(i=>new DefaultLedModel() { Color = i.ToMediaColor(), ShowText = false}));

                // A new editor control is created on each update and replaces the previous
                // PreviewContent.
                var editor = Manager.CreateControlEditor();
                editor.HorizontalAlignment = HorizontalAlignment.Stretch;
                editor.VerticalAlignment = VerticalAlignment.Stretch;

                (editor as IDefaultColorsEditor).SetContext(defaultColors.ToList(), Manager.DefaultColors);


                PreviewContent = editor;

                // Removing the handler before adding it leaves exactly one subscription on this
                // preset, however many times the preview is rebuilt. The weak subscription does
                // not keep this control alive through the preset.
                WeakEventManager<DefaultColorManagerPreset, EventArgs>.RemoveHandler(Preset, nameof(DefaultColorManagerPreset.CurrentColorChanged), UpdatePreview);
                WeakEventManager<DefaultColorManagerPreset, EventArgs>.AddHandler(Preset, nameof(DefaultColorManagerPreset.CurrentColorChanged), UpdatePreview);
            }
        }
        /// <summary>
        /// Adapts the event signature for the weak subscription and then rebuilds.
        /// </summary>
        void UpdatePreview(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        public object PreviewContent
        {
            get { return GetValue(PreviewContentProperty); }
            set { SetValue(PreviewContentProperty, value); }
        }

    }
}
