/*
 * User control that receives an AreaBuilderProfile through a dependency property, so a parent can
 * bind it in XAML. Its code-behind holds no other logic.
 */
using SimHub.Plugins.SimuLight.Models;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for AreaBuilderProfileControl.xaml
    /// </summary>
    public partial class AreaBuilderProfileControl : UserControl
    {

       

        /// <summary>
        /// The default is null, so the control has no profile until a parent sets or binds one.
        /// </summary>
        public static readonly DependencyProperty AreaBuilderProfileProperty = DependencyProperty.Register(nameof(AreaBuilderProfile), typeof(AreaBuilderProfile), typeof(AreaBuilderProfileControl), new PropertyMetadata(null));

        public AreaBuilderProfileControl()
        {
            

            InitializeComponent();

        }

        public AreaBuilderProfile AreaBuilderProfile
        {
            get { return (AreaBuilderProfile)GetValue(AreaBuilderProfileProperty); }
            set { SetValue(AreaBuilderProfileProperty, value); }
        }
    }
}
