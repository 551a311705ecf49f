/*
 * Drives an interactive dialog for working out which physical actuator answers to which role and
 * direction, by moving the axes of a motion output one at a time or all together. Loading starts
 * the output and installs IdentificationCallback on the motion device. Each tick then builds a
 * geometry from the assignment flagged Identify, or from every assignment in test-all mode, and
 * smooths it before handing it to an OutputWorker. Button handlers only change flags on
 * ActuatorRoleAssignment items, and the callback picks those up on its next tick. Closing swaps
 * the callback out and stops the worker and output under the same lock the callback holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.TextFormatting;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Outputs.ControllersAggregator;
using SimHub.Plugins.Motion.Transitions;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using TaltaZa.Extensions;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering.UI
{
    /// <summary>
    /// Logique d'interaction pour ActuatorOrderingIdentificationDialog.xaml
    /// </summary>
    public partial class ActuatorOrderingIdentificationDialog : SHDialogContentBase
    {
        /// <summary>
        /// Set to true while the output is being started in Start and while CheckStart waits for
        /// the test-all motion to begin.
        /// </summary>
        public static readonly DependencyProperty ConnectingProperty = DependencyProperty.Register(
            "Connecting", typeof(bool), typeof(ActuatorOrderingIdentificationDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            "Settings", typeof(ActuatorOrderingSettings), typeof(ActuatorOrderingIdentificationDialog),
            new PropertyMetadata(null));

        /// <summary>
        /// Oscillator sampled by FeedAxis; its Frequency is overwritten from
        /// settings.TestingFrequency on every call.
        /// </summary>
        private readonly TimeBasedLFO lfo = new TimeBasedLFO(0.5, 1);

        /// <summary>
        /// Shared by IdentificationCallback and ClosingAsync, so the worker and output are never
        /// stopped while a tick is building or sending a geometry.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// One smoothing transition per axis index, used only in Absolute mode so manual slider
        /// moves glide instead of jumping; cleared whenever the tested axis, mode or direction
        /// changes.
        /// </summary>
        private readonly Dictionary<int, SimpleDoubleTransition> manualTransitions =
            new Dictionary<int, SimpleDoubleTransition>();

        /// <summary>
        /// Smooths the whole geometry between states; ClosingAsync waits until it is no longer in
        /// transition before stopping.
        /// </summary>
        private readonly GeometryResultTransition transition = new GeometryResultTransition();

        /// <summary>
        /// Non-null only while the test-all dialog is open, so the connection-lost message is shown
        /// over that dialog instead of this one.
        /// </summary>
        private SHDialogContentBase childDialog;

        /// <summary>
        /// Set once the connection is found lost, so later callback ticks return at once instead of
        /// queuing more messages.
        /// </summary>
        private bool disabled;

        /// <summary>
        /// Becomes true only when the user ticks the don't-ask-again option of the first
        /// identification warning.
        /// </summary>
        private bool informationAsked;
        /// <summary>
        /// The index, mode and direction seen on the previous tick; a change in any of them
        /// restarts the transition. -1 means no axis was being tested.
        /// </summary>
        private int lastTestIndex = -1;

        private IdentificationMode lastIdentificationMode;
        private bool lastReverseDirection;

        /// <summary>
        /// Cached copy of the Settings dependency property, filled by SetSettings so background
        /// threads need not touch the dependency object.
        /// </summary>
        private ActuatorOrderingSettings settings;

        /// <summary>
        /// Set by TestAll while the all-axis test runs; makes the callback drive every assignment
        /// in Absolute mode.
        /// </summary>
        private bool testAll;

        /// <summary>
        /// Set by the callback once it has sent at least one test geometry; CheckStart polls it to
        /// know motion has begun.
        /// </summary>
        private bool testAllStarted;

        /// <summary>
        /// Lets Update start its ready transition only once, the first time the output reports it
        /// can accept live motion data.
        /// </summary>
        private bool waReadyforMotion;
        public ActuatorOrderingIdentificationDialog()
        {
            InitializeComponent();
            Loaded += ActuatorOrderingIdentificationDialog_Loaded;
            ShowOk = true;
            Title = "Axis configuration";
        }

        public SimHub.Plugins.Motion.Outputs.ControllersAggregator.OutputWorker OutputWorker { get; private set; }

        public bool Connecting
        {
            get => (bool)GetValue(ConnectingProperty);
            set => SetValue(ConnectingProperty, value);
        }

        public ActuatorOrderingSettings Settings
        {
            get => (ActuatorOrderingSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        private async void ActuatorOrderingIdentificationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            await Start();
        }

        protected override async Task ClosingAsync()
        {
            // A spinner covers the owner window while the async shutdown runs.
            using (SHSpinnerWindow.CreateSpinner(Window.GetWindow(this).Owner))
            {
                ActuatorOrderingSettings settings = null;
                // Dependency properties must be read on the UI thread, so the value is fetched
                // through the dispatcher before moving to a worker thread.
                Dispatcher.Invoke(() => settings = Settings);
                await Task.Run(async () =>
                {
                    // Lets a running transition finish so the axes settle, but gives up as soon as
                    // the output disconnects.
                    while (transition.InTransition && settings.OutputSettings.Output.IsConnected)
                    {
                        await Task.Delay(100);
                    }

                    // A no-op callback stops further geometry updates; the short delay gives any
                    // in-flight tick time to finish before stopping.
                    settings.OutputSettings.Output.MotionDevice.IdentificationCallback = dt => { };
                    await Task.Delay(100);

                    lock (lockObj)
                    {
                        // ReSharper disable once AccessToDisposedClosure
                        try
                        {
                            OutputWorker?.Stop();
                        }
                        catch
                        {
                            // ignored
                        }

                        try
                        {
                            settings.OutputSettings.Output.Stop();
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // The callback is cleared only after the output has stopped.
                    settings.OutputSettings.Output.MotionDevice.IdentificationCallback = null;
                });
            }
        }

        public override async Task<bool> OkAsync()
        {
            // Fills the cached settings field, which the checks below read.
            SetSettings();
            var possibleRoles = settings.PossibleRoles.ToList();
            var missingUnassignedPrimaryRoles = new List<KeyValuePair<ActuatorRole, string>>();
            var currentPrimaryRoles = ActuatorOrderingSettings.GetPrimaryRoles();

            // Collects primary roles that no assignment uses; ActuatorRole.None is excluded
            // because it stands for an unassigned actuator.
            foreach (var role in possibleRoles.Where(i => i.Key != ActuatorRole.None))
                if (!settings.CurrentRoles.Any(i => i.Role == role.Key) && currentPrimaryRoles.Contains(role.Key))
                    missingUnassignedPrimaryRoles.Add(role);

            var isSafe = true;
            // The missing-primary warning appears only for a primary output that is not
            // aggregated; answering No cancels the OK.
            if (Settings.OutputSettings.Output.IsPrimary && missingUnassignedPrimaryRoles.Any() &&
                !Settings.OutputSettings.Output.IsAggregated)
            {
                isSafe = await SHMessageBox.Show(
                             "One or more primary roles are unassigned, this might cause physical instabilities\r\n\r\n\t - " +
                             string.Join("\r\n\t - ", missingUnassignedPrimaryRoles.Select(i => i.Value)) +
                             "\r\n\r\nAre you sure to want to continue ?",
                             "Incomplete setup", MessageBoxButton.YesNo,
                             System.Windows.MessageBoxImage.Hand) ==
                         System.Windows.Forms.DialogResult.Yes;

                if (!isSafe) return false;
            }

            // Groups assigned roles and keeps groups with more than one member, e.g. two actuators
            // both set to the same role produce one entry.
            var multipleAssignments = settings.CurrentRoles.Where(i => i.Role != ActuatorRole.None)
                .GroupBy(i => i.Role).Where(i => i.Count() > 1);

            if (multipleAssignments.Any())
            {
                isSafe = await SHMessageBox.Show(
                             "One or more roles are assigned multiple times, \r\n\r\n\t - " +
                             string.Join("\r\n\t - ",
                                 multipleAssignments.Select(i => EnumLoc.GetDescription(i.Key))) +
                             "\r\n\r\nAre you sure to want to continue ?",
                             "Setup", MessageBoxButton.YesNo, MessageBoxImage.Hand) ==
                         System.Windows.Forms.DialogResult.Yes;

                if (!isSafe) return false;
            }

            var directionSensitiveRoles = ActuatorOrderingSettings.GetDirectionSensitiveRoles();
            var usedRoles = settings.CurrentRoles.Where(i => i.Role != ActuatorRole.None)
                .GroupBy(i => i.Role).Select(i => i.Key).ToList();

            // When any used role is direction-sensitive, the user is offered the all-axis test; OK
            // then succeeds whether or not the test is run.
            if (usedRoles.Intersect(directionSensitiveRoles).Any())
            {
                if (await SHMessageBox.Show(
                        "Is is strongly recommended to check every axis direction before completing the setup. \r\n\r\nDo you want to run the axis test before continuing.",
                        "Axis direction", MessageBoxButton.YesNo, MessageBoxImage.Question) == DialogResult.Yes)
                {
                    await TestAll();
                }

                return true;
            }

            return isSafe;
        }

        private async Task Start()
        {
            var window = Window.GetWindow(Dialog);
            // The window and dialog stay disabled while connecting, and the short delay lets the
            // UI show the connecting state before the blocking start.
            if (window != null) window.IsEnabled = false;
            Connecting = true;
            Dialog.IsEnabled = false;
            await Task.Delay(250);
            var settings = Settings;

            // Clears any identification flags left from an earlier session, so no axis starts
            // moving as soon as the callback is installed.
            foreach (var assignment in settings.CurrentRoles) assignment.Identify = false;

            var output = settings.OutputSettings.Output;
            // A no-op callback is installed before the output starts; the real one is attached
            // only after a successful connection.
            settings.OutputSettings.Output.MotionDevice.IdentificationCallback = dt => { };
            // Output.Start runs on a worker thread to keep the UI responsive.
            await Task.Run(() => { output.Start(true); });
            if (output.ConnectionState == OutputConnectionState.Connected)
            {
                // The OutputWorker is created only on success; the callback calls into it without
                // a null check.
                settings.OutputSettings.Output.MotionDevice.IdentificationCallback = IdentificationCallback;
                OutputWorker = new OutputWorker(settings.OutputSettings.Output, true, new CompositeGeometryResult());
                Connecting = false;
            }
            else
            {
                // The error text is trimmed so a blank LastErrorMessage leaves no trailing line
                // breaks.
                await SHMessageBox.Show(this,
                    ("Could not start interface, please verify settings\r\n" + output.LastErrorMessage).Trim('\n')
                    .Trim('\r').Trim(),
                    "Controller error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
            }

            Connecting = false;
            Dialog.IsEnabled = true;
            if (window != null) window.IsEnabled = true;
        }

        /// <summary>
        /// Called by the motion device on every tick, while the device is connected. It picks the
        /// first assignment flagged Identify, detects changes of axis, mode or direction, and sends
        /// either the test-all geometry, the single-axis geometry or the idle transition to the
        /// worker.
        /// </summary>
        private void IdentificationCallback(ITimeData time)
        {
            if (disabled) return;
            lock (lockObj)
            {
                SetSettings();
                // On connection loss the message and Close run on the UI thread, and the callback
                // is swapped for a no-op so no further ticks arrive.
                if (settings.OutputSettings.Output.ConnectionState != OutputConnectionState.Connected)
                {
                    disabled = true;
                    Dispatcher.Invoke(async () =>
                    {
                        settings.OutputSettings.Output.MotionDevice.IdentificationCallback = dt => { };
                        await SHMessageBox.Show(this.childDialog ?? this,
                            ("Controller connection lost\r\n" + settings.OutputSettings.Output.LastErrorMessage).Trim(
                                    '\n')
                            .Trim('\r').Trim()
                        );
                        Close();
                    });
                }

                var geometry = new GeometryResult();
                // FindIndex returns -1 when nothing is being identified; ItemAtIndexOrDefault then
                // yields null, so mode falls back to None and direction to false.
                var testIndex = settings.CurrentRoles.FindIndex(item => item.Identify);
                var identificationMode = settings.CurrentRoles.ItemAtIndexOrDefault(testIndex)?.IdentificationMode ??
                                         IdentificationMode.None;
                var reverseDirection = settings.CurrentRoles.ItemAtIndexOrDefault(testIndex)?.ReverseDirection ?? false;
                if (lastTestIndex != testIndex || lastIdentificationMode != identificationMode 
                                               || lastReverseDirection != reverseDirection)
                {
                    manualTransitions.Clear();
                    var speed = 500;
                    // Moves that enter or leave Absolute mode, or flip direction, get the slower
                    // 2000 speed instead of 500, softening larger jumps in target position.
                    if (lastIdentificationMode == IdentificationMode.Absolute ||
                        identificationMode == IdentificationMode.Absolute || lastReverseDirection != reverseDirection)
                        speed = 2000;

                    transition.StartTransition(time, speed);
                    lastTestIndex = testIndex;
                    lastIdentificationMode = identificationMode;
                    lastReverseDirection = reverseDirection;
                }

                // In test-all mode every assignment is fed in Absolute mode by its position in the
                // list, whatever single axis is flagged.
                if (testAll)
                {
                    var index = 0;
                    foreach (var assignment in settings.CurrentRoles)
                    {
                        FeedAxis(time, geometry, index, IdentificationMode.Absolute);
                        index++;
                    }

                    Update(time, geometry);

                    testAllStarted = true;
                    return;
                }

                if (testIndex >= 0)
                {
                    FeedAxis(time, geometry, testIndex, identificationMode);
                    Update(time, geometry);
                    testAllStarted = true;
                }
                else
                {
                    // With nothing under test, the empty geometry is passed through the
                    // transition, so axes ease back rather than stop abruptly.
                    testAllStarted = false;
                    if (transition.InTransition)
                    {
                        Update(time, geometry);
                        return;
                    }

                    OutputWorker.SetState(true, new CompositeGeometryResult(transition.DoTransition(time, geometry)));
                }
            }
        }

        /// <summary>
        /// Sends the geometry only when the output can accept live motion; otherwise an empty
        /// geometry goes through the transition. The first time the output becomes ready, a new
        /// transition is started so motion ramps in.
        /// </summary>
        private void Update(ITimeData time, GeometryResult geometry)
        {
            if (!settings.OutputSettings.Output.IsReadyForLiveMotionData())
            {
                OutputWorker.SetState(false, new CompositeGeometryResult(transition.DoTransition(time, new GeometryResult())));
                return;
            }
            if (!waReadyforMotion)
            {
                transition.StartTransition(time, 2000, 50);
                waReadyforMotion = true;
            }
            OutputWorker.SetState(false, new CompositeGeometryResult(transition.DoTransition(time, geometry)));
        }

        /// <summary>
        /// Writes one axis position into the geometry. The axis is addressed as role 100 plus the
        /// assignment index, e.g. index 2 becomes role value 102. Reverse direction negates the
        /// result in every mode.
        /// </summary>
        private void FeedAxis(ITimeData time, GeometryResult geometry, int testIndex,
            IdentificationMode identificationMode)
        {
            var isBelt = settings.CurrentRoles.ItemAtIndexOrDefault(testIndex)?.IsBelt ?? false;
            var reverseDirection = settings.CurrentRoles.ItemAtIndexOrDefault(testIndex)?.ReverseDirection ?? false;
            lfo.Frequency = settings.TestingFrequency;
            var role = (ActuatorRole)(100 + testIndex);

            var sample = lfo.Sample();

            var baseAmplitude = isBelt ? settings.BeltTestingAmplitude : settings.TestingAmplitude;

            switch (identificationMode)
            {
                case IdentificationMode.Absolute:

                    // Absolute mode follows the assignment's ManualPosition divided by 50,
                    // smoothed by that axis's own transition.
                    var manualTransition = manualTransitions.GetOrAdd(testIndex, () => new SimpleDoubleTransition(0.5));

                    var value = manualTransition.GetValue(time, settings.CurrentRoles.ItemAtIndexOrDefault(testIndex).ManualPosition / 50 * (!reverseDirection ? 1 : -1));
                    geometry.SetAxisPosition(role, 0, ActuatorMovementUnit.None, value
                    );
                    break;
                // LeftDown shifts the sample down by one before scaling, e.g. sample 0.5 and
                // amplitude 20 give (0.5 - 1) * 20 / 100 = -0.1.
                case IdentificationMode.LeftDown:
                    geometry.SetAxisPosition(role, 0, ActuatorMovementUnit.None,
                        ((sample - 1) * baseAmplitude * (!reverseDirection ? 1 : -1)) / 100
                    );
                    break;
                // UpRight shifts the sample up by one, e.g. sample 0.5 and amplitude 20 give (0.5
                // + 1) * 20 / 100 = 0.3.
                case IdentificationMode.UpRight:
                    geometry.SetAxisPosition(role, 0, ActuatorMovementUnit.None,
                        ((sample + 1) * baseAmplitude * (!reverseDirection ? 1 : -1)) / 100);
                    break;
                // None mode oscillates around zero and always uses TestingAmplitude, even when the
                // assignment is a belt.
                case IdentificationMode.None:
                    geometry.SetAxisPosition(role, 0, ActuatorMovementUnit.None,
                        (sample * settings.TestingAmplitude / 100) * (!reverseDirection ? 1 : -1));
                    break;
            }
        }

        /// <summary>
        /// Reads Settings only once, via the dispatcher since callers may be off the UI thread;
        /// later changes to the Settings property are not picked up.
        /// </summary>
        private void SetSettings()
        {
            if (settings == null)
                Dispatcher.Invoke(() => settings = Settings);
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Refreshes the role list before the drop-down shows it.
            Settings.UpdateAvailableRoles();
        }

        private async void ToggleTest_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).GetDataContext<ActuatorRoleAssignment>();
            item.IdentificationMode = IdentificationMode.None;
            await StartIdentifying(item);
        }

        /// <summary>
        /// Toggles identification for one assignment. The warning is shown only when switching on
        /// and the user has not chosen not to be asked again. Returns false, leaving Identify
        /// unchanged, if the user cancels.
        /// </summary>
        private async Task<bool> StartIdentifying(ActuatorRoleAssignment item)
        {
            if (!item.Identify && !informationAsked)
            {
                var doShow = await SHMessageBox.Show(
                    "The axis will start moving to let you identify it.\r\n\r\nImportant : If you are using a belt tensioner make sure it's free to move up to the center position before starting.\r\n\r\nDo you want to continue ?",
                    "Axis identification", MessageBoxButton.OKCancel, MessageBoxImage.Question, true);
                if (doShow.DialogResult != DialogResult.OK) return false;
                if (doShow.DontAskAgain) informationAsked = true;
            }

            item.Identify = !item.Identify;

            return true;
        }

        /// <summary>
        /// Assigns roles by position, the first assignment taking order[0] and so on, and resets
        /// every reverse flag; nothing changes unless the user confirms.
        /// </summary>
        private async Task ApplyOrder(ActuatorRole[] order)
        {
            var idx = 0;
            if (await SHMessageBox.Show("Are you sure to want to apply those assignments ?", "Apply common ordering",
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) == DialogResult.OK)
                foreach (var item in settings.CurrentRoles)
                {
                    item.Role = order.ItemAtIndexOrDefault(idx);
                    item.ReverseDirection = false;
                    idx++;
                }
        }

        private async void StartLeftDown_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).GetDataContext<ActuatorRoleAssignment>();
            item.IdentificationMode = IdentificationMode.LeftDown;
            await StartIdentifying(item);
        }

        private async void StartRightUp_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as FrameworkElement).GetDataContext<ActuatorRoleAssignment>();
            item.IdentificationMode = IdentificationMode.UpRight;
            await StartIdentifying(item);
        }

        private async void TestAllAxis_click(object sender, RoutedEventArgs e)
        {
            await TestAll();
        }

        /// <summary>
        /// Applies output settings, clears every assignment's test state, then flags the first
        /// assignment, which expects at least one to exist. Once the callback confirms motion has
        /// started, the position test dialog opens; every assignment is reset again when it closes.
        /// </summary>
        private async Task TestAll()
        {
            Settings.OutputSettings.Output.ApplySettings();
            foreach (var setting in Settings.CurrentRoles)
            {
                setting.IdentificationMode = IdentificationMode.None;
                setting.ManualPosition = 0;
                setting.Identify = false;
            }

            if (await StartIdentifying(Settings.CurrentRoles.First()))
            {
                testAll = true;
                // The child dialog opens only if motion actually began; if the connection drops
                // first, the test is skipped but the cleanup below still runs.
                if (await CheckStart())
                    try
                        {
                            childDialog = new AllAxisPositionTestDialog(Settings);
                            await ((AllAxisPositionTestDialog)childDialog).ShowDialogAsync(this);
                        }
                        finally
                        {
                            childDialog = null;
                        }

                foreach (var setting in Settings.CurrentRoles)
                {
                    setting.IdentificationMode = IdentificationMode.None;
                    setting.ManualPosition = 0;
                    setting.Identify = false;
                }

                testAll = false;
            }
        }

        /// <summary>
        /// Blocks the window and polls every 100 ms until the callback reports test motion or the
        /// output disconnects. Returns true only if still connected.
        /// </summary>
        private async Task<bool> CheckStart()
        {
            var window = Window.GetWindow(this);
            window.IsEnabled = false;
            Connecting = true;
            try
            {
                while (!testAllStarted && Settings.OutputSettings.Output.ConnectionState ==
                       OutputConnectionState.Connected)
                    await Task.Delay(100);
            }
            finally
            {
                window.IsEnabled = true;
                Connecting = false;
            }

            if (Settings.OutputSettings.Output.ConnectionState != OutputConnectionState.Connected) return false;

            return true;
        }
    }
}
