/*
 * Hosts an ordered, editable list of command parts in a dialog and keeps a text preview of the
 * whole command up to date. Each part's editor model converts to a command parser part, and the
 * string forms of these are joined in list order into Result. A 50 ms dispatcher timer redoes this
 * while the dialog is loaded, and the Loaded handler also selects the first part and computes the
 * preview once straight away. The add handlers create a part owned by GenericProtocolDefinition,
 * append it and select it. Delete and clone act on the clicked row's part after a yes/no
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon.PartsEditors
{
    /// <summary>
    /// Interaction logic for CommandEditorDialog.xaml
    /// </summary>
    public partial class CommandEditorDialog : SHDialogContentBase
    {
        #region Dependency properties
        /// <summary>
        /// Given as Owner to every part created by the add handlers; the dialog reads it but never
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty GenericProtocolDefinitionProperty = DependencyProperty.Register(nameof(GenericProtocolDefinition), typeof(IGenericProtocolDefinition), typeof(CommandEditorDialog), new PropertyMetadata(null));
        public IGenericProtocolDefinition GenericProtocolDefinition
        {
            get { return (IGenericProtocolDefinition)GetValue(GenericProtocolDefinitionProperty); }
            set { SetValue(GenericProtocolDefinitionProperty, value); }
        }

        /// <summary>
        /// Rebuilt from Commands on every timer tick, so a value set from outside is replaced
        /// within about 50 ms while the dialog is loaded.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register(nameof(Result), typeof(string), typeof(CommandEditorDialog), new PropertyMetadata(null));
        public string Result
        {
            get { return (string)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty SelectedCommandProperty = DependencyProperty.Register("SelectedCommand", typeof(ICommandEditorModel), typeof(CommandEditorDialog), new PropertyMetadata(null));
        public ICommandEditorModel SelectedCommand
        {
            get { return (ICommandEditorModel)GetValue(SelectedCommandProperty); }
            set { SetValue(SelectedCommandProperty, value); }
        }

        /// <summary>
        /// Must be set before Loaded fires. The null check there only guards the selection, while
        /// Timer_Tick and the add, delete and clone handlers use the collection directly.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty = DependencyProperty.Register(nameof(Commands), typeof(ObservableCollection<ICommandEditorModel>), typeof(CommandEditorDialog), new PropertyMetadata(null));
        public ObservableCollection<ICommandEditorModel> Commands
        {
            get { return (ObservableCollection<ICommandEditorModel>)GetValue(CommandsProperty); }
            set { SetValue(CommandsProperty, value); }
        }
        #endregion

        /// <summary>
        /// Polling picks up edits made inside a part's own properties as well as additions and
        /// removals in the list.
        /// </summary>
        private DispatcherTimer timer;

        public CommandEditorDialog()
        {
            InitializeComponent();

            ShowOk = true;
            ShowCancel = true;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += Timer_Tick;

            Loaded += CommandEditorDialog_Loaded;
            Unloaded += CommandEditorDialog_Unloaded;
        }

        /// <summary>
        /// Stops the polling when the dialog is unloaded; Loaded starts it again, so a dialog that
        /// is loaded a second time resumes updating.
        /// </summary>
        private void CommandEditorDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void CommandEditorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            SelectedCommand = Commands?.FirstOrDefault();
            // Fills Result at once so the preview is not left stale for the first 50 ms interval.
            Timer_Tick(null, null);
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Parts are joined with no separator, so parts rendering "A" and "01" give "A01", and
            // an empty list gives an empty string.
            Result = string.Join("", Commands.Select(i => i.ToCommandParserPart().AsString()));
        }

        public override async Task<bool> CancelAsync()
        {
            // Yields true only when the user answers Yes to the discard prompt; any other answer
            // yields false.
            return await Styles.SHMessageBox.Show(this, "Are you sure you want to close the command editor?\r\n\r\nAll unsaved changes will be lost.", "Discard command changes", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == System.Windows.Forms.DialogResult.Yes;
        }

        private void AddAxisOutputDefault_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new CommandParserPartAxisDefaultEditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem);
            SelectedCommand = newItem;
        }

        private void AddHexChar_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new CommandParserPartHexCharEditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem);
            SelectedCommand = newItem;
        }

        private void AddStringOutput_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new CommandParserPartStringEditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem);
            SelectedCommand = newItem;
        }

        private void AddPoseAxisOutput_Click(object sender, RoutedEventArgs e)
        {
            var newItem2 = new CommandParserPartPoseAxisV2EditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem2);
            SelectedCommand = newItem2;
        }

        private void AddActuatorOutput_Click(object sender, RoutedEventArgs e)
        {
            var newItem2 = new CommandParserPartActuatorPositionEditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem2);
            SelectedCommand = newItem2;
        }

        private async void Delete_click(object sender, RoutedEventArgs e)
        {
            // The part comes from the data context of the clicked element, which is the list row
            // whose button was pressed.
            var param = (sender as FrameworkElement).GetDataContext<ICommandEditorModel>();
            if (await Styles.SHMessageBox.Show("Are you sure you want to delete this part?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                Commands.Remove(param);
            }
        }

        private async void Clone_click(object sender, RoutedEventArgs e)
        {
            var param = (sender as FrameworkElement).GetDataContext<ICommandEditorModel>();
            // The index is read before the confirmation is awaited. The clone goes right after the
            // original, so cloning the part at index 2 inserts at index 3.
            int itemPosition = Commands.IndexOf(param);

            if (await Styles.SHMessageBox.Show("Are you sure you want to clone this part?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                // The round trip through ToCommandParserPart and ToEditorModel gives a separate
                // editor model built from the original's current values. Unlike the add handlers,
                // this leaves the selection unchanged.
                Commands.Insert(itemPosition + 1, param.ToCommandParserPart().ToEditorModel());
            }
        }

        private void AddSettingOutput_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new CommandParserPartSettingEditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem);
            SelectedCommand = newItem;
        }

        private void AddNumericSettingOutput_Click(object sender, RoutedEventArgs e)
        {
            var newItem = new CommandParserPartSetting2EditorModel { Owner = GenericProtocolDefinition };
            Commands.Add(newItem);
            SelectedCommand = newItem;
        }
    }
}
