/*
 * User control for a single licence, holding a LicenceInfo in a dependency property that its
 * markup can bind to; it has no other behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Licensing;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour LicenceInfosItem.xaml
    /// </summary>
    public partial class LicenceInfosItem : UserControl
    {
        public LicenceInfosItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered without default metadata, so the value is null until set or bound.
        /// </summary>
        public static readonly DependencyProperty LicenceInfoProperty = DependencyProperty.Register(nameof(LicenceInfo), typeof(LicenceInfo), typeof(LicenceInfosItem));

        public LicenceInfo LicenceInfo
        {
            get => (LicenceInfo)this.GetValue(LicenceInfoProperty);
            set => this.SetValue(LicenceInfoProperty, value);
        }
    }
}
