/*
 * Edits a bindable list of car class descriptions through two dependency properties: CarClasses
 * holds the list, and SelectedCarClass holds the current pick. The toolbar delete removes the
 * selected entry. The inline delete removes the entry bound to the clicked row. Add appends a new
 * description with a placeholder class name. All handlers change CarClasses in place, so anything
 * bound to that ObservableCollection sees the change immediately, and the property must be set
 * before a button is used.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour DashboardCarClassOverridesEditor.xaml
    /// </summary>
    public partial class DashboardCarClassOverridesEditor : UserControl
    {
        
        public static readonly DependencyProperty SelectedCarClassProperty =
        DependencyProperty.Register("SelectedCarClass", typeof(GameReaderCommon.CarClassDescription), typeof(DashboardCarClassOverridesEditor), new PropertyMetadata(null));
        public GameReaderCommon.CarClassDescription SelectedCarClass
        {
            get { return (GameReaderCommon.CarClassDescription)GetValue(SelectedCarClassProperty); }
            set { SetValue(SelectedCarClassProperty, value); }
        }

        public static readonly DependencyProperty CarClassesProperty =
        DependencyProperty.Register("CarClasses", typeof(ObservableCollection<GameReaderCommon.CarClassDescription>), typeof(DashboardCarClassOverridesEditor), new PropertyMetadata(null));
        public ObservableCollection<GameReaderCommon.CarClassDescription> CarClasses
        {
            get { return (ObservableCollection<GameReaderCommon.CarClassDescription>)GetValue(CarClassesProperty); }
            set { SetValue(CarClassesProperty, value); }
        }

        public DashboardCarClassOverridesEditor()
        {
            InitializeComponent();
        }

        private void DeleteVariable_Click(object sender, RoutedEventArgs e)
        {
            // ObservableCollection.Remove returns false instead of throwing when SelectedCarClass
            // is null or no longer in the list, so a click with nothing selected does nothing.
            this.CarClasses.Remove(this.SelectedCarClass);
        }

        private void NewVariable_Click(object sender, RoutedEventArgs e)
        {
            // A new entry starts with the literal placeholder ClassName and is appended at the end
            // of the list.
            this.CarClasses.Add(new GameReaderCommon.CarClassDescription() { ClassName = "car class name" });
        }

        private void DeleteOverrideInline_Click(object sender, RoutedEventArgs e)
        {
            // The item comes from the clicked row's data context, so this delete works without
            // changing SelectedCarClass.
            GameReaderCommon.CarClassDescription cpv = (sender as FrameworkElement).GetDataContext<GameReaderCommon.CarClassDescription>();
            this.CarClasses.Remove(cpv);
        }
    }
}
