/*
 * Dialog content that displays a DescriptorContent, bound through a dependency property, and lets
 * the user import it or cancel.
 */
namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder.UI
{
    using SimHub.Plugins.Styles;

    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ImportDecriptorBuilderDialog.xaml
    /// </summary>
    public partial class ImportDecriptorBuilderDialog : SimHub.Plugins.UI.SHDialogContentBase
    {

        public ImportDecriptorBuilderDialog()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DescriptorContentProperty =
            DependencyProperty.Register("DescriptorContent",
                                        typeof(DescriptorContent),
                                        typeof(ImportDecriptorBuilderDialog));

        public DescriptorContent DescriptorContent
        {
            get => (DescriptorContent)GetValue(DescriptorContentProperty);
            set => SetValue(DescriptorContentProperty, value);
        }

        /// <summary>
        /// Cancel closes the dialog directly and does not go through the OK path.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Import triggers the host dialog's OK handling through SimulateOk instead of closing
        /// directly. That is how the caller tells an import apart from a cancel.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Dialog.SimulateOk();
        }
    }
}
