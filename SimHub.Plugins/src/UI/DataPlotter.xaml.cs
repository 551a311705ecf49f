/*
 * Window that plots one formula's value over time. The formula constructor wraps the text as an
 * NCalc ExpressionValue inside a MainViewModel, which becomes both the bound DataContext and the
 * MainViewModel dependency property. Disposing that view model stops its refresh timer.
 */
using System;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Render;
using SimHub.Plugins.Styles;
using TextBox = System.Windows.Controls.TextBox;

namespace SimHub.Plugins.UI
{
    /// <summary>
    ///     Interaction logic for DataPlotter.xaml
    /// </summary>
    public partial class DataPlotter : SHMetroWindow
    {
        public DataPlotter()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }

        /// <summary>
        /// Registered with null metadata, so its default is null and no change callback runs; only
        /// this class can assign it through the CLR setter.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MainViewModelProperty = System.Windows.DependencyProperty.Register(nameof(MainViewModel), typeof(MainViewModel), typeof(DataPlotter), null);

        public MainViewModel MainViewModel
        {
            get => (MainViewModel)GetValue(MainViewModelProperty);
            private set => SetValue(MainViewModelProperty, value);
        }

        public DataPlotter(string formula)
        {
            InitializeComponent();
            MainViewModel = new MainViewModel
            {
                Formula = new ExpressionValue(formula, Interpreter.NCalc)
            };
            DataContext = MainViewModel;
            // DataContext here is the view model assigned just above, so its 16 ms refresh timer
            // stops as soon as closing begins.
            Closing += (s, e) => { (DataContext as IDisposable).Dispose(); };
            Title = "Data Plotter";
        }

        protected override void OnClosed(EventArgs e)
        {
            // Null-conditional because the parameterless constructor fills only DataContext and
            // leaves this property unset.
            MainViewModel?.Dispose();
            base.OnClosed(e);
        }
    }
}
