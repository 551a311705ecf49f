/*
 * Code-behind for a content control defined in GridBorder.xaml, adding two boolean dependency
 * properties, IsWorst and IsBest, that default to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.PersistantTracker
{
    /// <summary>
    /// Logique d'interaction pour GridBorder.xaml
    /// </summary>
    public partial class GridBorder : ContentControl
    {
        public GridBorder()
        {
            InitializeComponent();
        }

        public bool IsWorst
        {
            get { return (bool)GetValue(IsWorstProperty); }
            set { SetValue(IsWorstProperty, value); }
        }
        /// <summary>
        /// Registered as dependency properties so bindings and triggers can set and observe them;
        /// the CLR wrappers only forward to GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsWorstProperty =
            DependencyProperty.Register("IsWorst", typeof(bool), typeof(GridBorder), new PropertyMetadata(false));

        public bool IsBest
        {
            get { return (bool)GetValue(IsBestProperty); }
            set { SetValue(IsBestProperty, value); }
        }
        public static readonly DependencyProperty IsBestProperty =
            DependencyProperty.Register("IsBest", typeof(bool), typeof(GridBorder), new PropertyMetadata(false));
    }
    
}
