using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Picks a button colour from a palette (CustomPalette) or by its red, green and blue levels; each change
    /// raises SelectedColorChanged so callers can preview it. ApplyToAllButtons is the "apply to all" choice.
    /// </summary>
    public partial class DefaultButtonColorDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(DefaultButtonColorDialog),
            new PropertyMetadata(Colors.Black, (d, e) => ((DefaultButtonColorDialog)d).OnSelectedColorChanged()));

        public static readonly DependencyProperty CustomPaletteProperty = DependencyProperty.Register(nameof(CustomPalette), typeof(List<Color>), typeof(DefaultButtonColorDialog));

        public static readonly DependencyProperty ApplyToAllButtonsProperty = DependencyProperty.Register(nameof(ApplyToAllButtons), typeof(bool), typeof(DefaultButtonColorDialog));

        /// <summary>
        /// Set while UpdateSliders writes the sliders, so that Slider_ValueChanged does not turn
        /// those writes back into a new SelectedColor.
        /// </summary>
        private bool updatingSliders;

        public DefaultButtonColorDialog()
        {
            InitializeComponent();
            // The change callback does not run for the default colour, black, so the sliders are
            // synced once here.
            UpdateSliders();
        }

        public event EventHandler SelectedColorChanged;

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public List<Color> CustomPalette
        {
            get => (List<Color>)GetValue(CustomPaletteProperty);
            set => SetValue(CustomPaletteProperty, value);
        }

        public bool ApplyToAllButtons
        {
            get => (bool)GetValue(ApplyToAllButtonsProperty);
            set => SetValue(ApplyToAllButtonsProperty, value);
        }

        private void OnSelectedColorChanged()
        {
            UpdateSliders();
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateSliders()
        {
            // The colour can change before InitializeComponent has made the sliders, for example
            // when the XAML sets it. Then there is nothing to sync.
            if (sliderR == null)
                return;
            updatingSliders = true;
            sliderR.Value = SelectedColor.R;
            sliderG.Value = SelectedColor.G;
            sliderB.Value = SelectedColor.B;
            updatingSliders = false;
        }

        private void PaletteColor_Click(object sender, RoutedEventArgs e)
        {
            // Palette entries carry their colour in Tag. Clicks from anything else are ignored.
            if ((sender as FrameworkElement)?.Tag is Color color)
                SelectedColor = color;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still setting initial slider values, before
            // all three sliders exist.
            if (updatingSliders || sliderR == null || sliderG == null || sliderB == null)
                return;
            // Alpha is kept from the current colour. The byte cast drops the fraction, so a slider
            // at 127.9 gives 127.
            SelectedColor = Color.FromArgb(SelectedColor.A, (byte)sliderR.Value, (byte)sliderG.Value, (byte)sliderB.Value);
        }

        private void ApplyToAll_Changed(object sender, RoutedEventArgs e)
        {
            // The caller applies or reverts the other buttons on the next change notice.
            SelectedColorChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
