/*
 * Lets the user choose a motion controller output, either one at a time or, in multiple-controller
 * mode, as a list. Choices come from standard, generic and legacy outputs built in the
 * constructor, from preset files found on disk, or from a file the user imports. The constructor
 * fills and sorts these lists and subscribes to SelectedOutputs. Selection changes, mode changes
 * and list edits all go through UpdateOK, which enables OK only when something is chosen.
 * Double-clicking an entry or importing a file sets SelectedOutput, returns OK and closes right
 * away. ForAggregated removes aggregator outputs and must be called before the dialog is shown.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner;
using SimHub.Plugins.Motion.Outputs.Dummy;
using SimHub.Plugins.Motion.Outputs.DynamicX;
using SimHub.Plugins.Motion.Outputs.GenericSerialV2;
using SimHub.Plugins.Motion.Outputs.GenericUDPV2;
using SimHub.Plugins.Motion.Outputs.GM53Dofs;
using SimHub.Plugins.Motion.Outputs.Motion4sim;
using SimHub.Plugins.Motion.Outputs.PTActuatorsCAN;
using SimHub.Plugins.Motion.Outputs.SCN;
using SimHub.Plugins.Motion.Outputs.SMC3_V2;
using SimHub.Plugins.Motion.Outputs.Telvatra;
using SimHub.Plugins.Motion.Outputs.VNM;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Logique d'interaction pour OutputPicker.xaml
    /// </summary>
    public partial class OutputPicker : SHDialogContentBase
    {
        public static readonly DependencyProperty AllowMultipleControllersProperty =
            DependencyProperty.Register("AllowMultipleControllers", typeof(bool), typeof(OutputPicker), new PropertyMetadata(false));

        /// <summary>
        /// The change callback makes switching between single and multiple mode re-check whether OK
        /// may be enabled.
        /// </summary>
        public static readonly DependencyProperty UseMultipleControllersProperty =
            DependencyProperty.Register("UseMultipleControllers", typeof(bool), typeof(OutputPicker), new PropertyMetadata(false, changed));

        /// <summary>
        /// The constructor replaces this metadata default with a new collection for each picker and
        /// subscribes to that collection's changes.
        /// </summary>
        public static readonly DependencyProperty SelectedOutputsProperty =
            DependencyProperty.Register("SelectedOutputs", typeof(ObservableCollection<IMotionOutput>), typeof(OutputPicker), new PropertyMetadata(new ObservableCollection<IMotionOutput>()));

        public static readonly DependencyProperty PresetsProperty =
            DependencyProperty.Register("Presets", typeof(ObservableCollection<IMotionOutput>), typeof(OutputPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty OutputsProperty =
            DependencyProperty.Register("Outputs", typeof(ObservableCollection<IMotionOutput>), typeof(OutputPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty LegacyOutputsProperty =
            DependencyProperty.Register("LegacyOutputs", typeof(ObservableCollection<IMotionOutput>), typeof(OutputPicker), new PropertyMetadata(null));

        public static readonly DependencyProperty GenericOutputsProperty =
            DependencyProperty.Register("GenericOutputs", typeof(ObservableCollection<IMotionOutput>), typeof(OutputPicker), new PropertyMetadata(null));

        /// <summary>
        /// The same callback as UseMultipleControllers, so picking or clearing an output
        /// re-evaluates OK.
        /// </summary>
        public static readonly DependencyProperty SelectedOutputProperty =
            DependencyProperty.Register("SelectedOutput", typeof(IMotionOutput), typeof(OutputPicker), new PropertyMetadata(null, changed));

        public static readonly DependencyProperty AggregatedProperty =
            DependencyProperty.Register("Aggregated", typeof(bool), typeof(OutputPicker), new PropertyMetadata(false));

        /// <summary>
        /// Opens a resizable 1200 by 900 window and hands back the button result; AddAnother_Click
        /// awaits this on a nested picker.
        /// </summary>
        public async Task<System.Windows.Forms.DialogResult> OpenDialog(DependencyObject owner)
        {
            return await ShowDialogWindowAsync(owner, new WindowOptions()
            {
                DialogOptions = DialogOptions.Resizable,
                WindowStartWidth = 1200,
                WindowStartHeight = 900,
            });
        }

        public bool AllowMultipleControllers
        {
            get { return (bool)GetValue(AllowMultipleControllersProperty); }
            set { SetValue(AllowMultipleControllersProperty, value); }
        }

        public bool UseMultipleControllers
        {
            get { return (bool)GetValue(UseMultipleControllersProperty); }
            set { SetValue(UseMultipleControllersProperty, value); }
        }

        public ObservableCollection<IMotionOutput> SelectedOutputs
        {
            get { return (ObservableCollection<IMotionOutput>)GetValue(SelectedOutputsProperty); }
            set { SetValue(SelectedOutputsProperty, value); }
        }

        public OutputPicker()
        {
            InitializeComponent();
            ShowCancel = true;
            ShowOk = true;
            // OK stays disabled until UpdateOK finds a selection.
            IsOkEnabled = false;

            // Generic outputs keep their constructor state, because neither loop below sets their
            // ImportType or loads their defaults.
            ObservableCollection<IMotionOutput> generics = new ObservableCollection<IMotionOutput>
            {
                new GenericSerialOutputV2(),
                new GenericUDPOutputV2(),
                new DummyOutput(),
            };

            ObservableCollection<IMotionOutput> outputs = new ObservableCollection<IMotionOutput>
            {

                new DynamicXDX2UltraOutput(),

                new ThermaltakeGM53DofsOutput(),
                new Cammus3DofsOutput(),
                new TrakRacer3DOFMotionSystemOutput(),
                new RaceBearMotion4XOutput(),

                new TelvatraAMCControllerOutput(),
                new Telvatra4UControllerOutput(),

                new VNMControllerOutput(),
                new Motion4simControllerOutput(),

                new PTActuatorsCANOutput(),

                new DIYSimHubBeltTensionerOutput(),

                new SMC3OutputH6P6(),
                new SMC3OutputV2H3P3H2P2(),
                new SMC3OutputV2H4(),
                new SMC3OutputNJMotionEvoLegacy(),
                new SMC3OutputV2Single(),

                new SCNOutput(),
            };

            // Each standard output is marked as a factory entry and filled with its default
            // settings.
            foreach (var output in outputs)
            {
                output.ImportType = ImportType.Factory;
                output.LoadDefaultSettings();
            }


            ObservableCollection<IMotionOutput> legacyOutputs = new ObservableCollection<IMotionOutput>
            {
                new TelvatraAMCOpenHardwareControllerOutput(),
                new TelvatraAMCMDBOXControllerOutput(),
            };

            // The concatenation covers both standard and legacy outputs, so legacy entries also
            // become factory entries with default settings.
            foreach (var output in outputs.Concat(legacyOutputs))
            {
                output.ImportType = ImportType.Factory;
                output.LoadDefaultSettings();
            }

            // Presets must exist before the loop below adds to it.
            Presets = new ObservableCollection<IMotionOutput>();

            // The relative path resolves against the process working directory. A missing folder
            // yields no presets.
            var presetPaths = Directory.Exists("Motion\\Presets") ? Directory.GetFiles("Motion\\Presets", "*.shmotioncontroller", SearchOption.AllDirectories) : new string[0];
            // Each preset file is parsed on its own, so one bad file is logged and skipped without
            // stopping the others.
            foreach (string file in presetPaths)
            {
                try
                {

                    // If the parsed settings have no Output, the CustomName check below throws a
                    // NullReferenceException, which the catch logs like any other read error.
                    Simhub.Plugins.Motion.Settings.MotionControllerSettings controllerSettings = file.FromJsonFile<Simhub.Plugins.Motion.Settings.MotionControllerSettings>();

                    // Aggregated multi-controller setups are refused as presets, so a preset
                    // always stands for a single controller.
                    if (controllerSettings.Output is ControllersAggregatorOutput)
                    {
                        Logging.Current.Error("Error while processing controller preset " + file + " : multiple controllers are not accepted as a preset.");
                    }
                    else
                    {
                        // A preset needs a CustomName, because an unnamed one could not be told
                        // apart from the factory entry of the same type.
                        if (string.IsNullOrEmpty(controllerSettings.Output.CustomName))
                        {
                            Logging.Current.Error("Error while processing controller preset " + file + " : controllers with no specific name are not accepted.");
                        }
                        else
                        {
                            // Accepted presets are tagged Preset so they can be told apart from
                            // factory and imported outputs.
                            controllerSettings.Output.ImportType = ImportType.Preset;
                            Presets.Add(controllerSettings.Output);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while processing controller preset " + file + " :" + ex.Message);
                }
            }

            // Sorting by Name builds new collections, so the order in the lists above has no
            // effect on what is displayed.
            Outputs = new ObservableCollection<IMotionOutput>(outputs.OrderBy(i => i.Name));
            GenericOutputs = new ObservableCollection<IMotionOutput>(generics.OrderBy(i => i.Name));
            LegacyOutputs = new ObservableCollection<IMotionOutput>(legacyOutputs.OrderBy(i => i.Name));

            SelectedOutputs = new ObservableCollection<IMotionOutput>();
            // Adding or removing entries re-runs UpdateOK, which is what enables OK in
            // multiple-controller mode.
            SelectedOutputs.CollectionChanged += SelectedOutputs_CollectionChanged;
        }

        private void SelectedOutputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateOK();
        }

        /// <summary>
        /// Preselects the picker's own instance whose runtime type exactly matches the current
        /// output, searching standard, then generic, then legacy outputs. For example, a current
        /// SCNOutput selects the SCNOutput built in the constructor, not the passed object. A
        /// subclass does not match its base type, and a type found nowhere sets SelectedOutput to
        /// null. A null argument leaves the selection unchanged.
        /// </summary>
        public void SetCurrentOutput(IMotionOutput currentOutput)
        {
            if (currentOutput != null)
            {
                SelectedOutput = Outputs.FirstOrDefault(i => i.GetType() == currentOutput?.GetType()) ?? GenericOutputs.FirstOrDefault(i => i.GetType() == currentOutput?.GetType()) ?? LegacyOutputs.FirstOrDefault(i => i.GetType() == currentOutput?.GetType());
            }
        }

        public ObservableCollection<IMotionOutput> Presets
        {
            get { return (ObservableCollection<IMotionOutput>)GetValue(PresetsProperty); }
            set { SetValue(PresetsProperty, value); }
        }

        public ObservableCollection<IMotionOutput> Outputs
        {
            get { return (ObservableCollection<IMotionOutput>)GetValue(OutputsProperty); }
            set { SetValue(OutputsProperty, value); }
        }

        public ObservableCollection<IMotionOutput> LegacyOutputs
        {
            get { return (ObservableCollection<IMotionOutput>)GetValue(LegacyOutputsProperty); }
            set { SetValue(LegacyOutputsProperty, value); }
        }

        public ObservableCollection<IMotionOutput> GenericOutputs
        {
            get { return (ObservableCollection<IMotionOutput>)GetValue(GenericOutputsProperty); }
            set { SetValue(GenericOutputsProperty, value); }
        }

        public IMotionOutput SelectedOutput
        {
            get { return (IMotionOutput)GetValue(SelectedOutputProperty); }
            set { SetValue(SelectedOutputProperty, value); }
        }

        /// <summary>
        /// One static callback serves both registered properties; d is always an OutputPicker
        /// because both are registered on that type.
        /// </summary>
        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as OutputPicker).UpdateOK();
        }

        /// <summary>
        /// In multiple mode only the list counts, so a leftover SelectedOutput does not enable OK.
        /// For example, with UseMultipleControllers true and SelectedOutputs empty, OK stays
        /// disabled even if SelectedOutput is set.
        /// </summary>
        private void UpdateOK()
        {
            if (UseMultipleControllers)
            {
                IsOkEnabled = SelectedOutputs.Count > 0;
            }
            else
            {
                IsOkEnabled = SelectedOutput != null;
            }
        }

        /// <summary>
        /// A double-click takes the clicked row's data context as the choice and confirms at once,
        /// with no need to press OK.
        /// </summary>
        private void SHListBox_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectedOutput = (sender as FrameworkElement).GetDataContext<IMotionOutput>();
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Presets confirm the same way, returning the deserialized preset instance tagged Preset.
        /// </summary>
        private void Preset_ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectedOutput = (sender as FrameworkElement).GetDataContext<IMotionOutput>();
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Fluent setup for a picker used inside an aggregated controller. It drops aggregator
        /// outputs from Outputs so an aggregator cannot be nested in itself, then returns the same
        /// picker.
        /// </summary>
        public OutputPicker ForAggregated()
        {
            Aggregated = true;
            this.Outputs.RemoveAll(i => i is ControllersAggregatorOutput);
            return this;
        }

        public bool Aggregated
        {
            get { return (bool)GetValue(AggregatedProperty); }
            set { SetValue(AggregatedProperty, value); }
        }

        private void ImportControllerFromFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is keyed by a setting name and starts in the user's documents folder.
            SHOpenFileDialog dialog = new SHOpenFileDialog("MotionOutputSettingExport", Environment.SpecialFolder.Personal, "SimHub");

            dialog.Filter = "Motion Output Setting (*.shmotioncontroller)|*.shmotioncontroller";
            // ShowDialog returns a nullable bool, so only an explicit true goes on to read the
            // file.
            if (dialog.ShowDialog() == true)
            {
                Simhub.Plugins.Motion.Settings.MotionControllerSettings controllerSettings = null;
                try
                {
                    // Read and parse failures are logged here and leave controllerSettings null.
                    controllerSettings = dialog.FileName.FromJsonFile<Simhub.Plugins.Motion.Settings.MotionControllerSettings>();
                }
                catch (Exception ex)
                {
                    Logging.Current.Error("Error while importing controller " + dialog.FileName + " :" + ex.Message);
                }

                // An unreadable file or a file without an output is ignored and the picker stays open.
                if (controllerSettings?.Output != null)
                {
                    // The imported output is tagged Imported and returned as the choice, ending
                    // the dialog with OK.
                    controllerSettings.Output.ImportType = ImportType.Imported;
                    SelectedOutput = controllerSettings.Output;
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
            }
        }

        private void scrollToStandard(object sender, RoutedEventArgs e)
        {
            // The standard section sits at the top, so scrolling home reaches it without
            // measuring.
            sv.ScrollToHome();
        }
        private void scrollToGeneric(object sender, RoutedEventArgs e)
        {
            // The section's top-left corner is mapped into sv coordinates and its Y becomes the
            // scroll offset. TransformToAncestor throws if genericControllers is not a visual
            // descendant of sv.
            var point = genericControllers.TransformToAncestor(sv).Transform(new Point(0, 0));
            sv.ScrollToVerticalOffset(point.Y);
        }
        private void scrollToPresets(object sender, RoutedEventArgs e)
        {
            // Same measurement for the presets section.
            var point = presetControllers.TransformToAncestor(sv).Transform(new Point(0, 0));
            sv.ScrollToVerticalOffset(point.Y);
        }
        private void scrollToLegacy(object sender, RoutedEventArgs e)
        {
            // Same measurement for the legacy section.
            var point = legacyControllers.TransformToAncestor(sv).Transform(new Point(0, 0));
            sv.ScrollToVerticalOffset(point.Y);
        }

        private void DeleteOutput_Click(object sender, RoutedEventArgs e)
        {
            // The button's data context identifies the row to remove; the collection change then
            // re-evaluates OK.
            IMotionOutput motionOutput = (sender as FrameworkElement).GetDataContext<IMotionOutput>();
            SelectedOutputs.Remove(motionOutput);
        }

        /// <summary>
        /// A nested picker with its own freshly built lists and reloaded presets supplies one more
        /// controller for the multiple-controller list. Only a confirmed result is added;
        /// cancelling adds nothing.
        /// </summary>
        private async void AddAnother_Click(object sender, RoutedEventArgs e)
        {
            OutputPicker picker = new OutputPicker();
            if (await picker.OpenDialog(this) == System.Windows.Forms.DialogResult.OK)
            {
                SelectedOutputs.Add(picker.SelectedOutput);
            }
        }

        private void OpenPresetsLibrary(object sender, RoutedEventArgs e)
        {
            // The address is handed to the operating system to open with its default handler.
            System.Diagnostics.Process.Start("https://presets.example/motion-presets");
        }

        private void SHLinkButtonInline_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the clicked output's Comments text in a separate dialog with only an OK button,
        /// wrapped at a width of 600.
        /// </summary>
        private async void Compatibilitynotes(object sender, RoutedEventArgs e)
        {
            IMotionOutput motionOutput = (sender as FrameworkElement).GetDataContext<IMotionOutput>();
            SHDialogContentBase body = new SHDialogContentBase()
            {
                Title = "Compatibility notes",
                Content = new FormattableTextBlock()
                {
                    Margin = new Thickness(20),
                    TextWrapping = TextWrapping.Wrap,
                    Width = 600,
                    FormattableText = motionOutput.Comments
                },
                ShowOk = true,
            };

            // Awaiting keeps this handler running until the notes dialog closes.
            await body.ShowDialogWindowAsync(this);

        }
    }
}
