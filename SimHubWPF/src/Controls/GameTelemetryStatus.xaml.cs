/*
 * Exposes a MainModel through the Model dependency property for the control's XAML to bind to; it
 * holds no other logic.
 */
using SimHubWPF;
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for GameTelemetryStatus.xaml
    /// </summary>
    public partial class GameTelemetryStatus : UserControl
    {
        /// <summary>
        /// Has no default value or change callback, so Model stays null until assigned or bound.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(MainModel), typeof(GameTelemetryStatus));

        public GameTelemetryStatus()
        {
            InitializeComponent();
        }

        public MainModel Model
        {
            get => (MainModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}
