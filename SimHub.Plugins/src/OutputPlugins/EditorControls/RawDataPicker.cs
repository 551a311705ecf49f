/*
 * Dialog content for picking a node from the game's raw data. UpdateSample fills DataToShow from
 * the last live data, or from the game's sample when there is none. It sets IsSampleData to match
 * and resets the dialog buttons, and it runs at construction and again on Refresh. Selecting a
 * node sets SelectedNode, whose change callback enables OK, and double-clicking a node closes the
 * dialog with OK.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// Logique d'interaction pour RawDataPicker.xaml
    /// </summary>
    public partial class RawDataPicker : Plugins.UI.SHDialogContentBase
    {

        public static readonly DependencyProperty DataToShowProperty =
            DependencyProperty.Register("DataToShow", typeof(object), typeof(RawDataPicker), new PropertyMetadata(null));

        /// <summary>
        /// True when DataToShow holds the game's sample rather than live data.
        /// </summary>
        public static readonly DependencyProperty IsSampleDataProperty =
                   DependencyProperty.Register("IsSampleData", typeof(bool), typeof(RawDataPicker), new PropertyMetadata(false));
        
        public static readonly DependencyProperty SelectedNodeProperty =
            DependencyProperty.Register("SelectedNode", typeof(Plugins.UI.TreeNode), typeof(RawDataPicker), new PropertyMetadata(null,nodechanged));

        public RawDataPicker()
        {
            InitializeComponent();
            UpdateSample();
        }

        public object DataToShow
        {
            get { return GetValue(DataToShowProperty); }
            set { SetValue(DataToShowProperty, value); }

        }

        /// <summary>
        /// A null anywhere along the live-data chain switches to the sample. OK starts disabled and
        /// is enabled only by nodechanged.
        /// </summary>
        private void UpdateSample()
        {
            var data = PluginManager.Instance?.LastData?.NewData?.GetRawDataObject();
            if (data == null)
            {
                data = PluginManager.Instance.GameManager.GetRawDataSample();
                IsSampleData = true;

            }
            else
            {
                IsSampleData = false;
            }
            DataToShow = data;
            ShowCancel = true;
            IsOkEnabled = false;
        }

        public bool IsSampleData
        {
            get { return (bool)GetValue(IsSampleDataProperty); }
            set { SetValue(IsSampleDataProperty, value); }
        }

        public Plugins.UI.TreeNode SelectedNode
        {
            get { return (Plugins.UI.TreeNode)GetValue(SelectedNodeProperty); }
            set { SetValue(SelectedNodeProperty, value); }
        }

        /// <summary>
        /// Runs on each SelectedNode change: a null node disables OK, and any other node enables
        /// it.
        /// </summary>
        private static void nodechanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RawDataPicker).IsOkEnabled = (d as RawDataPicker).SelectedNode != null;
        }

        /// <summary>
        /// Closes with OK directly, without checking IsOkEnabled.
        /// </summary>
        private void viewer_NodeDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close(System.Windows.Forms.DialogResult.OK);
        }

        private void SHButtonSecondary_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateSample();
        }
    }
}
