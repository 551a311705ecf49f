/*
 * Wraps car class color overrides editing in a dialog content page. It exposes CarClasses as a
 * dependency property so the hosted editor can bind to the same collection, and it turns on the OK
 * button and sets the title when constructed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardCarClassOverridesEditorDialog : SimHub.Plugins.UI.SHDialogContentBase
    {
        /// <summary>
        /// Defaults to null; the dialog's content reads the list from here, so the caller assigns
        /// it before showing the dialog.
        /// </summary>
        public static readonly DependencyProperty CarClassesProperty = DependencyProperty.Register("CarClasses", typeof(ObservableCollection<GameReaderCommon.CarClassDescription>), typeof(DashboardCarClassOverridesEditorDialog), new PropertyMetadata(null));
        public ObservableCollection<GameReaderCommon.CarClassDescription> CarClasses
        {
            get
            {
                return (ObservableCollection<GameReaderCommon.CarClassDescription>)GetValue(CarClassesProperty);
            }
            set
            {
                SetValue(CarClassesProperty, value);
            }
        }

        public DashboardCarClassOverridesEditorDialog()
        {
            InitializeComponent();

            this.ShowOk = true;
            this.Title = "Car class colors overrides";
        }
    }
}
