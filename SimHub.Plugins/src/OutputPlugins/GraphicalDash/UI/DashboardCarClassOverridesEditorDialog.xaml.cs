/*
 * Dialog content for the car class color overrides, exposing a bindable CarClasses collection and
 * configuring the dialog shell with an OK button and a fixed title.
 */
using GameReaderCommon;
using SimHub.Plugins.UI;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardCarClassOverridesEditorDialog  : SHDialogContentBase
    {
        public static readonly DependencyProperty CarClassesProperty = DependencyProperty.Register(
             nameof(CarClasses), typeof(ObservableCollection<CarClassDescription>), typeof(DashboardCarClassOverridesEditorDialog), new PropertyMetadata(null));


        public ObservableCollection<CarClassDescription> CarClasses
        {
            get { return (ObservableCollection<CarClassDescription>)GetValue(CarClassesProperty); }
            set { SetValue(CarClassesProperty, value); }
        }

        public DashboardCarClassOverridesEditorDialog()
        {
            InitializeComponent();

            // These are set after InitializeComponent, so they replace any value the markup
            // assigned to the same properties.
            ShowOk = true;
            Title = "Car class colors overrides";
        }
    }

}
