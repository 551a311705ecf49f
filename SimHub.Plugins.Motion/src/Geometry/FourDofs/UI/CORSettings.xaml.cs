/*
 * Provides a user control that exposes the four-corner settings as a bindable dependency property
 * for the centre-of-rotation settings markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear;
using SimHub.Plugins.Motion.Geometry.Common.FourDofs;

namespace SimHub.Plugins.Motion.Geometry.FourDofs.UI
{
    /// <summary>
    /// Logique d'interaction pour CORSettings.xaml
    /// </summary>
    public partial class CORSettings : UserControl
    {
        #region Attachments binding
        /// <summary>
        /// Registers the property with a null default, so the control shows nothing bound until
        /// settings are assigned.
        /// </summary>
        public static readonly DependencyProperty FourDofsettingsProperty = DependencyProperty.Register(
                                                                        "FourDofsettings",
                                                                        typeof(IFourDofsettings),
                                                                        typeof(CORSettings),
                                                                        new PropertyMetadata(null));

        public IFourDofsettings FourDofsettings
        {
            // Casts the stored value; it returns null when nothing has been assigned.
            get => (IFourDofsettings)GetValue(FourDofsettingsProperty);
            set => SetValue(FourDofsettingsProperty, value);
        }
        #endregion
        public CORSettings()
        {
            InitializeComponent();
        }
    }
}
