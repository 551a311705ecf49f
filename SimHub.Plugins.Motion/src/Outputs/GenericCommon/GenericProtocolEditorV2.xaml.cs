/*
 * Code-behind for a WPF user control editing a GenericProtocolDefinitionV2. Each button finds its
 * target through its data context and forwards to the definition: delete passes the bound command,
 * add passes the bound command list, and help opens a phases dialog.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.Styles;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// Interaction logic for GenericProtocolEditorV2.xaml
    /// </summary>
    public partial class GenericProtocolEditorV2 : UserControl
    {
        public GenericProtocolEditorV2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered without metadata, so it defaults to null and the click handlers assume a
        /// definition has been set.
        /// </summary>
        public static readonly DependencyProperty GenericProtocolDefinitionProperty = DependencyProperty.Register(nameof(GenericProtocolDefinition), typeof(GenericProtocolDefinitionV2), typeof(GenericProtocolEditorV2));
        public GenericProtocolDefinitionV2 GenericProtocolDefinition { get => (GenericProtocolDefinitionV2)this.GetValue(GenericProtocolDefinitionProperty); set => SetValue(GenericProtocolDefinitionProperty, value); }

        private void DeleteCommand_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var genericCommand = fe.GetDataContext<GenericCommand>();
            // Whether anything is removed depends on DeleteCommand, which keeps the last update
            // command.
            GenericProtocolDefinition.DeleteCommand(genericCommand);
        }

        private void AddCommand_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var collection = fe.GetDataContext<ICommandCollection>();
            // The clicked element's data context must be one of the definition's command lists;
            // the new command's delay depends on that list's element type.
            GenericProtocolDefinition.AddCommand(collection);
        }

        /// <summary>
        /// Async void because it is an event handler; it awaits the dialog without blocking the
        /// interface.
        /// </summary>
        private async void HelpPhases_Click(object sender, RoutedEventArgs e)
        {
            await new GenericProtocolPhasesHelpDialog().ShowDialogAsync(this);
        }
    }
}
