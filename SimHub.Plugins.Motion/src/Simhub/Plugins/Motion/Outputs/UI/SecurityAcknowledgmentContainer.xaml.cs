/*
 * A WPF container that asks the user to acknowledge a security notice for an output's settings.
 * When OutputSettingsBase is set, a callback derives ISecurityAcknowledgementOutput from it, and
 * the Continue button marks the acknowledgement as accepted on that object.
 */
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Styles;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Logique d'interaction pour SecurityAcknowledgmentContainer.xaml
    /// </summary>
    public partial class SecurityAcknowledgmentContainer : UserControl
    {
        public SecurityAcknowledgmentContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Normally assigned by the change callback of OutputSettingsBase rather than bound by
        /// hand.
        /// </summary>
        public ISecurityAcknowledgementOutput ISecurityAcknowledgementOutput
        {
            get { return (ISecurityAcknowledgementOutput)GetValue(ISecurityAcknowledgementOutputProperty); }
            set { SetValue(ISecurityAcknowledgementOutputProperty, value); }
        }

        public static readonly DependencyProperty ISecurityAcknowledgementOutputProperty =
            DependencyProperty.Register("ISecurityAcknowledgementOutput", typeof(ISecurityAcknowledgementOutput), typeof(SecurityAcknowledgmentContainer), new PropertyMetadata(null));

        public OutputSettingsBase OutputSettingsBase
        {
            get { return (OutputSettingsBase)GetValue(OutputSettingsBaseProperty); }
            set { SetValue(OutputSettingsBaseProperty, value); }
        }

        public static readonly DependencyProperty OutputSettingsBaseProperty =
            DependencyProperty.Register("OutputSettingsBase", typeof(OutputSettingsBase), typeof(SecurityAcknowledgmentContainer), new PropertyMetadata(null, changed));

        /// <summary>
        /// Runs on every change of OutputSettingsBase. The as-cast yields null when the new
        /// settings don't implement ISecurityAcknowledgementOutput, so switching to such settings
        /// clears the acknowledgement target.
        /// </summary>
        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SecurityAcknowledgmentContainer).ISecurityAcknowledgementOutput = (d as SecurityAcknowledgmentContainer).OutputSettingsBase as ISecurityAcknowledgementOutput;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Skips the flag when the current settings have no acknowledgement to accept.
            if (this.ISecurityAcknowledgementOutput != null)
            {
                this.ISecurityAcknowledgementOutput.SecurityAcknowledgementAccepted = true;
            }
            // The checkbox is unticked whether or not a flag was set, so it must be ticked again
            // before the next acknowledgement.
            this.cbOK.IsChecked = false;
        }
    }
}
