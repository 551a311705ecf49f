/*
 * A user control that only loads its XAML and exposes the shared MainModel as a bindable Model
 * property; its code-behind holds no other logic.
 */
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.Styles;

using System.Windows;
using System.Windows.Controls;


namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour GameSupportInfo.xaml
    /// </summary>
    public partial class GameSupportInfo : UserControl
    {
        /// <summary>
        /// Model defaults to null until the host assigns it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(MainModel), typeof(GameSupportInfo), new PropertyMetadata(null));

        public MainModel Model
        {
            get { return (MainModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public GameSupportInfo()
        {
            InitializeComponent();
        }

       
    }
}
