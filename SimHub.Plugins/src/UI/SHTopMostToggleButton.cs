/*
 * A toggle button that, once loaded inside an SHMetroWindow, mirrors that window. Its checked
 * state and TopMost follow the window's Topmost, and its ShowTopMostButton and Visibility follow
 * the window's ShowTopMostButton. Inside any other window no bindings are made, so the button
 * keeps its own defaults.
 */
using System.Windows;
using System.Windows.Controls;
using TaltaZa.WPF.Converters;

namespace SimHub.Plugins.UI
{
    public class SHTopMostToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty ShowTopMostButtonProperty = DependencyProperty.Register("ShowTopMostButton", typeof(bool), typeof(SHTopMostToggleButton), new PropertyMetadata(false));
        public static readonly DependencyProperty TopMostProperty = DependencyProperty.Register("TopMost", typeof(bool), typeof(SHTopMostToggleButton), new PropertyMetadata(false));

        static SHTopMostToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHTopMostToggleButton), new FrameworkPropertyMetadata(typeof(SHTopMostToggleButton), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }
        public SHTopMostToggleButton()
        {
            this.Loaded += new RoutedEventHandler(this.SHTopMostToggleButton_Loaded);
        }

        public bool ShowTopMostButton
        {
            get => (bool)GetValue(ShowTopMostButtonProperty);
            set => SetValue(ShowTopMostButtonProperty, value);
        }
        public bool TopMost
        {
            get => (bool)GetValue(TopMostProperty);
            set => SetValue(TopMostProperty, value);
        }


        /// <summary>
        /// The bindings are set on Loaded because Window.GetWindow can find the host window only
        /// once the button sits in that window's element tree.
        /// </summary>
        private void SHTopMostToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is SHMetroWindow win)
            {
                // Each binding is a new object because a binding is sealed once it is used, and
                // its Source or Converter could not be set afterwards.
                var bind = new System.Windows.Data.Binding("Topmost");
                bind.Source = win;
                SetBinding(SHTopMostToggleButton.TopMostProperty, bind);

                bind = new System.Windows.Data.Binding("Topmost");
                bind.Source = win;
                // IsChecked binds two-way by default, so clicking the button changes the window's
                // Topmost. TopMost, by contrast, only follows the window.
                SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, bind);


                bind = new System.Windows.Data.Binding("ShowTopMostButton");
                bind.Source = win;
                SetBinding(SHTopMostToggleButton.ShowTopMostButtonProperty, bind);

                bind = new System.Windows.Data.Binding("ShowTopMostButton");
                bind.Source = win;
                bind.Converter = new BooleanToVisibilityConverter();
                // The converter turns the window's boolean flag into a Visibility value for this
                // button.
                SetBinding(System.Windows.Controls.Primitives.ToggleButton.VisibilityProperty, bind);
            }

        }
    }
}
