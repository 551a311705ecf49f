/*
 * Tracks whether the clipboard holds settings copied from an effect of the same runtime type and,
 * on click, pastes them into that effect. CanPaste is recomputed when a non-null effect is
 * assigned, when the control loads, and whenever the application Paste command's CanExecute state
 * changes. The subscription to that static event is added on Loaded and removed on Unloaded, so an
 * unloaded control is no longer referenced by it.
 */
namespace SimHub.Plugins.Motion.UI
{
    using Contracts;
    using Newtonsoft.Json;
    using SimHub.Plugins.Styles;
    using System.Windows;
    using System.Windows.Input;

    public partial class EffectSettingsPasteButton : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty CanPasteProperty =
            DependencyProperty.Register(nameof(CanPaste), typeof(bool), typeof(EffectSettingsPasteButton), new PropertyMetadata(false));

        public static readonly DependencyProperty MotionEffectProperty =
            DependencyProperty.Register(nameof(MotionEffect), typeof(IMotionEffect), typeof(EffectSettingsPasteButton), new PropertyMetadata(null, onChanged));

        public EffectSettingsPasteButton()
        {
            InitializeComponent();
            Loaded += EffectSettingsPasteButton_Loaded;
            Unloaded += EffectSettingsPasteButton_UnLoaded;
        }

        //-------------< Data-Bounded Properties >--------------//
        public bool CanPaste
        {
            get { return (bool)GetValue(CanPasteProperty); }
            set { SetValue(CanPasteProperty, value); }
        }

        public IMotionEffect MotionEffect
        {
            get { return (IMotionEffect)GetValue(MotionEffectProperty); }
            set { SetValue(MotionEffectProperty, value); }
        }

        //-------------< CallBacks and event handlers >--------------//
        private static void onChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting the effect to null leaves CanPaste at its last value.
            if (e.NewValue != null)
                (d as EffectSettingsPasteButton).UpdatePasteState();
        }
        private void EffectSettingsPasteButton_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePasteState();
            ApplicationCommands.Paste.CanExecuteChanged += Paste_CanExecuteChanged;
        }

        private void EffectSettingsPasteButton_UnLoaded(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Paste.CanExecuteChanged -= Paste_CanExecuteChanged;
        }

        private void Paste_CanExecuteChanged(object sender, System.EventArgs e)
        {
            UpdatePasteState();
        }

        //------------< General Methodes >------------------//
        private void UpdatePasteState()
        {
            // The clipboard check is queued on the dispatcher rather than run inline, so the
            // calling handler returns before the clipboard is read.
            Dispatcher.InvokeAsync(()=>{
                CanPaste = Clipboard.ContainsData("Copy_" + MotionEffect?.GetType()?.Name );
            });            
        }

        private void PasteEffectSettings_Click(object sender, RoutedEventArgs e)
        {
            var copiedSettings = Clipboard.GetData("Copy_" + MotionEffect?.GetType()?.Name) as string;
            if(!string.IsNullOrWhiteSpace(copiedSettings))
                JsonConvert.PopulateObject(copiedSettings,MotionEffect.SettingsBase);
        }
    }
}
