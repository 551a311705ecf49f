/*
 * Defines a WPF control that exposes an LMUSettings object through a dependency property, and the
 * settings class that holds an ABS detection threshold together with a percent form for the UI.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace RfactorReader
{
    /// <summary>
    /// Interaction logic for LMUGameSettingsUI.xaml
    /// </summary>
    public partial class LMUGameSettingsUI : UserControl
    {
        /// <summary>
        /// Registered with a null default, so the control holds no settings until a value is bound
        /// or assigned.
        /// </summary>
        public static readonly DependencyProperty LMUSettingsProperty = DependencyProperty.Register(nameof(LMUSettings), typeof(LMUSettings), typeof(LMUGameSettingsUI), new PropertyMetadata(null));
        public LMUSettings LMUSettings { get => (LMUSettings)GetValue(LMUSettingsProperty); set => SetValue(LMUSettingsProperty, value); }
        public LMUGameSettingsUI()
        {
            InitializeComponent();
        }
    }
    public class LMUSettings : INotifyPropertyChanged
    {
        public double ABSDetection { get; set; } = 0.5;
        /// <summary>
        /// Excluded from JSON, so only ABSDetection is saved. The percent is derived through Map
        /// and UnMap over 0.2–0.8 and 0–100, and the setter rounds the stored threshold to two
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public double ABSDEtectionPercent
        {
            get
            {
                return ABSDetection.Map(0.2, 0.8, 0, 100);
            }
            set
            {
                ABSDetection = Math.Round(value.UnMap(0.2, 0.8, 0, 100), 2);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
