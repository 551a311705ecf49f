/*
 * Dialog content that asks how to handle an identity change between the current descriptor and an
 * incoming one, with OK and Cancel shown. Its model is built once in the constructor from both
 * descriptors and exposed as a dependency property for the view to bind.
 */
using SimHub.Plugins.UI;
using System.Windows;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public partial class DescriptorIdentityChangeDialog : SHDialogContentBase
    {
        public DescriptorIdentityChangeDialog(DescriptorContent currentDescriptor, DescriptorContent incomingDescriptor)
        {
            InitializeComponent();
            Model = new DescriptorIdentityChangeDialogModel(currentDescriptor, incomingDescriptor);
            Title = "Device identity change";
            ShowOk = true;
            ShowCancel = true;
        }

        public DescriptorIdentityChangeDialogModel Model
        {
            get => (DescriptorIdentityChangeDialogModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(DescriptorIdentityChangeDialogModel), typeof(DescriptorIdentityChangeDialog));
    }
}
