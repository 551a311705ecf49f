/*
 * Dialog content for editing the generic serial protocol. It exposes the output as a dependency
 * property so the XAML can bind to it, shows an OK button and uses "Edit" as its title.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI
{
    public partial class GenericSerialOutputSettingsProtocol : SimHub.Plugins.UI.SHDialogContentBase
    {
        /// <summary>
        /// Registered as a dependency property with a null default, so bindings work before an
        /// output is assigned.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericSerialOutputV2), typeof(GenericSerialOutputSettingsProtocol), new PropertyMetadata(null));
        public GenericSerialOutputSettingsProtocol ()
        {
            this.InitializeComponent();
            ShowOk = true;
            Title = "Edit";
        }
        public GenericSerialOutputV2 Output
        {
            get { return (GenericSerialOutputV2)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
