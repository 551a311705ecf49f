/*
 * List control that holds a SoundOutputManager and lets its add button start adding a sound card
 * through that manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio.UI
{
    public partial class SoundOutputListLow : UserControl
    {
        public static readonly DependencyProperty SoundOutputManagerProperty = DependencyProperty.Register(nameof(SoundOutputManager), typeof(SoundOutputManager), typeof(SoundOutputListLow), new PropertyMetadata(null));

          public SoundOutputListLow()
        {
            InitializeComponent();
        }

        public SoundOutputManager SoundOutputManager
        {
            get => (SoundOutputManager)GetValue(SoundOutputManagerProperty);
            set => SetValue(SoundOutputManagerProperty, value);
        }

        private async void AddSoundCard_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes this control to the manager; SoundOutputManager must be set before the button
            // is clicked.
            await SoundOutputManager.AddSoundCard(this);
        }
    }
}
