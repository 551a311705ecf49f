/*
 * Code-behind for a control that edits a bound collection of car class descriptions. Buttons add a
 * new entry with a placeholder class name, remove the selected entry, or remove the entry of the
 * row whose inline button was clicked. Every edit goes straight to the bound CarClasses
 * collection, so a caller must supply it before any button is used.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardCarClassOverridesEditor : UserControl
    {
        public DashboardCarClassOverridesEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the list entry the markup marks as selected; the delete button reads it.
        /// </summary>
        public static readonly DependencyProperty SelectedCarClassProperty = DependencyProperty.Register(
           nameof(SelectedCarClass), typeof(CarClassDescription), typeof(DashboardCarClassOverridesEditor), new PropertyMetadata(null));
        
        public CarClassDescription SelectedCarClass
        {
            get { return (CarClassDescription)GetValue(SelectedCarClassProperty); }
            set { SetValue(SelectedCarClassProperty, value); }
        }

        public static readonly DependencyProperty CarClassesProperty = DependencyProperty.Register(
         nameof(CarClasses), typeof(ObservableCollection<CarClassDescription>), typeof(DashboardCarClassOverridesEditor), new PropertyMetadata(null));

        public ObservableCollection<CarClassDescription> CarClasses
        {
            get { return (ObservableCollection<CarClassDescription>)GetValue(CarClassesProperty); }
            set { SetValue(CarClassesProperty, value); }
        }

        private void DeleteVariable_Click(object sender, RoutedEventArgs e)
        {
            // Collection Remove returns false when the item is absent, so a null selection leaves
            // the list unchanged.
            CarClasses.Remove(SelectedCarClass);
        }

         private void NewVariable_Click(object sender, RoutedEventArgs e)
        {
            CarClasses.Add(new CarClassDescription() { ClassName="car class name"});
        }
        private void DeleteOverrideInline_Click(object sender, RoutedEventArgs e)
        {
            // The inline button sits inside an item row, so its data context is that row's entry;
            // a sender that is not a FrameworkElement yields null through the null-conditional,
            // and nothing is removed.
            var colorOverrideDescription = (sender as FrameworkElement)?.GetDataContext<CarClassDescription>();
            CarClasses.Remove(colorOverrideDescription);
        }
    }

}
