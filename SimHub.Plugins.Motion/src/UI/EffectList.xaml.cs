/*
 * Handles the per-effect actions in a list of motion effects: reset, open the analyzer, copy
 * settings, save as defaults, and collapse children on expand. Each handler gets its effect from
 * the DataContext of the clicked element rather than from a field, so one handler serves every
 * row.
 */
namespace SimHub.Plugins.Motion.UI
{
    using Contracts;
    using GameReaderCommon;
    using SimHub.Plugins.Styles;
    using System.Windows;
    using TaltaZa;
    using System.Windows.Forms;

    public partial class EffectList : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty EffectsProperty =
            DependencyProperty.Register(nameof(Effects), typeof(object), typeof(EffectList), new PropertyMetadata(null));

        public EffectList()
        {
            InitializeComponent();
        }

        public object Effects
        {
            get { return GetValue(EffectsProperty); }
            set { SetValue(EffectsProperty, value); }
        }

        private async void ResetEffectSettings_Click(object sender, RoutedEventArgs e)
        {
            // The reset runs only when the user confirms with OK. Choosing Cancel leaves the
            // settings untouched.
            if (await SHMessageBox.Show("Are you sure you want to reset this effect to its baseline settings? This operation can't be reverted.", "Reset effect settings", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == DialogResult.OK)
            {
                (sender as FrameworkElement).GetDataContext<IMotionEffect>().ResetSettings();
            }
        }

        private async void ShowTuner_Click(object sender, RoutedEventArgs e)
        {
            var effect = (sender as FrameworkElement).GetDataContext<IMotionEffect>();
            var dialog = new EffectAnalyzer(effect) { Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner };

            // The analyzer is shown modally only if a record was picked. Otherwise the dialog is
            // never shown.
            if(await dialog.PickRecord(this))
            {
                dialog.ShowDialog();
            }            
        }

        private void CopyEffectSettings_Click(object sender, RoutedEventArgs e)
        {
            var effect = (sender as FrameworkElement).GetDataContext<IMotionEffect>();
            // The settings go to the clipboard as JSON under a custom format named after the
            // effect's runtime type. A paste therefore matches only an effect of the same class.
            System.Windows.Clipboard.SetData("Copy_" + effect.GetType().Name, effect.SettingsBase.ToJson());
        }
        
        private void DefaultEffectSettings_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<IMotionEffect>().SaveAsDefaults();
        }

        private void SHExpander_Expanded(object sender, RoutedEventArgs e)
        {
            var currentEffect = (sender as FrameworkElement).GetDataContext<IMotionEffect>();
            // Expanding an effect sets ChildExpanded to false on every one of its child effects.
            foreach (var effect in currentEffect.ChildEffects)
            {
                effect.ChildExpanded = false;
            }
        }
    }
}
