/*
 * Settings control bound to a `GenericSerialOutputV2Base` through the `Output` dependency
 * property; the XAML binds to that output, which is null until one is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI
{
    public partial class GenericSerialOutputSettingsV2Base : UserControl
    {
        /// <summary>
        /// The property type is `GenericSerialOutputV2Base`, unlike the other controls here, which
        /// are typed to `GenericSerialOutputV2`.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericSerialOutputV2Base), typeof(GenericSerialOutputSettingsV2Base), new PropertyMetadata(null));
        public GenericSerialOutputSettingsV2Base()
        {
            this.InitializeComponent();
        }

        public GenericSerialOutputV2Base Output
        {
            get
            {
                return (GenericSerialOutputV2Base)this.GetValue(GenericSerialOutputSettingsV2Base.OutputProperty);
            }
            set
            {
                this.SetValue(GenericSerialOutputSettingsV2Base.OutputProperty, value);
            }
        }
    }
}
