/*
 * User control exposing a Manager dependency property so the widget manager can be set or bound
 * from XAML; the property wrapper only reads and writes that dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.HomeWidgets.UI
{
    /// <summary>
    /// Logika interakce pro WidgetList.xaml
    /// </summary>
    public partial class WidgetList : UserControl
    {
        public static readonly DependencyProperty ManagerProperty =
                                        DependencyProperty.Register("Manager", typeof(WidgetManager), typeof(WidgetList));

        public WidgetList()
        {
            InitializeComponent();
        }
        public WidgetManager Manager
        {
            get { return (WidgetManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

    }
}
