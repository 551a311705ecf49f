/*
 * A window that monitors a motion device: every 10 ms, while it is loaded, it reads one
 * six-degree-of-freedom pose from the shared memory region "Local\\motionRigPose" into Model and
 * refreshes the device's per-axis target positions. Setting Device subscribes the window to that
 * device's geometry changes, and each change rebuilds PositionStatusModel with one row per axis
 * the primary geometry uses. A window placement persister restores and saves the settings panel
 * state, the details toggle and the selected tab. Buttons and Ctrl+O turn the motion compensation
 * override on or off, start quick roll and pitch tests, and calibrate the sensor.
 */
using Newtonsoft.Json;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TaltaZa.Extensions;
using TaltaZa.WPF.WindowPlacementStore;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.MotionCompensation
{
    /// <summary>
    /// Logique d'interaction pour MMFMonitor.xaml
    /// </summary>
    public partial class MMFMonitor : SHMetroWindow
    {
        /// <summary>
        /// Show more details about axis of all balance values of the compensation in the monitoring UI
        /// </summary>
        public static readonly DependencyProperty ShowMoreDetailsProperty = DependencyProperty.Register("ShowMoreDetails", typeof(bool), typeof(MMFMonitor), new PropertyMetadata(true));
        /// <summary>
        /// Defaults to true, so the window starts with the panel assumed open, and the callback
        /// widens or narrows the window only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty OpenPanelProperty = DependencyProperty.Register("OpenPanel", typeof(bool), typeof(MMFMonitor), new PropertyMetadata(true, new PropertyChangedCallback(OpenPanelChanged)));
        /// <summary>
        /// Defaults to null, so assigning a device in the constructor counts as a change and runs
        /// DeviceChanged.
        /// </summary>
        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(MotionDevice), typeof(MMFMonitor), new PropertyMetadata(null, new PropertyChangedCallback(DeviceChanged)));

        /// <summary>
        /// Runs at Render priority on the UI thread; it is started on Loaded and stopped on
        /// Unloaded.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Unmanaged byte size of one SixDofData record, used as the view length so each read
        /// covers exactly one pose at offset 0.
        /// </summary>
        private static readonly int PoseSize = Marshal.SizeOf<SixDofData>();
        private readonly WindowPlacementPersister persister;

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(SixDofDataModel), typeof(MMFMonitor), new PropertyMetadata(null));
        public static readonly DependencyProperty PositionStatusModelProperty = DependencyProperty.Register("PositionStatusModel", typeof(MMFMonitorPositionStatusModel), typeof(MMFMonitor), new PropertyMetadata(null));

        /// <summary>
        /// InitializeComponent runs first because Persister_BeforeLoad and OpenPanelChanged use
        /// tabControl and settingPanel, and Model is created before the timer can tick and write
        /// into it.
        /// </summary>
        public MMFMonitor(MotionDevice device)
        {
            InitializeComponent();
            Model = new SixDofDataModel();
            PositionStatusModel = new MMFMonitorPositionStatusModel();

            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10.0);
            timer.Tick += Timer_Tick;
            Loaded += MMFMonitor_Loaded;
            Unloaded += MMFMonitor_Unloaded;
            Device = device;
            // Ctrl+O triggers the same handler as the force button and turns the compensation
            // override on.
            RoutedCommand command = new RoutedCommand();
            command.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
            CommandBindings.Add(new CommandBinding(command, btnforce_Click));
            persister = new JsonPlacementPersister().Attach(this);
            persister.BeforeLoad += Persister_BeforeLoad;
            persister.OnSave += Persister_OnSave;
            // Applies the stored settings at once, without waiting for the persister's own load;
            // Persister_BeforeLoad returns early when this is null.
            Persister_BeforeLoad(persister, persister.GetSetting());
        }
        /// <summary>
        /// Keys written here must match the keys read back in Persister_BeforeLoad.
        /// </summary>
        private void Persister_OnSave(object sender, PlacementSettings e)
        {
            e.CustomSettings["OpenPanel"] = OpenPanel;
            e.CustomSettings["ShowMoreDetails"] = ShowMoreDetails;
            e.CustomSettings["LastTab"] = tabControl.SelectedIndex;
        }

        public bool ShowMoreDetails
        {
            get { return (bool)GetValue(ShowMoreDetailsProperty); }
            set { SetValue(ShowMoreDetailsProperty, value); }
        }
        /// <summary>
        /// Each setting is restored in its own try block, so a missing or badly typed value falls
        /// back silently and doesn't stop the others; the bool casts throw unless the stored object
        /// is a boxed bool, while Convert.ToInt32 also accepts other numeric types and strings.
        /// </summary>
        private void Persister_BeforeLoad(object sender, PlacementSettings e)
        {
            if (e == null)
            {
                return;
            }

            try
            {
                tabControl.SelectedIndex = Convert.ToInt32(e.CustomSettings.GetValueOrDefault("LastTab", 0));
            }
            catch
            {
                //ignored
            }
            try
            {
                OpenPanel = (bool)e.CustomSettings.GetValueOrDefault("OpenPanel", true);
                // Setting OpenPanel to false also runs OpenPanelChanged, which collapses the panel
                // and narrows the window by 820; this line then makes sure the panel is collapsed.
                if (!OpenPanel)
                {
                    settingPanel.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                //ignored
            }
            try
            {
                ShowMoreDetails = (bool)e.CustomSettings.GetValueOrDefault("ShowMoreDetails", true);
            }
            catch
            {
                //ignored
            }
        }

        public bool OpenPanel
        {
            get { return (bool)GetValue(OpenPanelProperty); }
            set { SetValue(OpenPanelProperty, value); }
        }

        /// <summary>
        /// Showing the panel adds 820 to the window width and hiding it subtracts 820, so a
        /// 1000-wide window shrinks to 180 and returns to 1000 when the panel is reopened.
        /// </summary>
        static void OpenPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as MMFMonitor).OpenPanel)
            {
                (d as MMFMonitor).settingPanel.Visibility = Visibility.Visible;
                (d as MMFMonitor).Width += 820f;
            }
            else
            {
                (d as MMFMonitor).settingPanel.Visibility = Visibility.Collapsed;
                (d as MMFMonitor).Width -= 820f;
            }
        }

        private void btnforce_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Device.MotionCompensationOverride.OverrideMc = true;
        }

        public MotionDevice Device
        {
            get { return (MotionDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }
        /// <summary>
        /// Moves the geometry-change subscription from the old device to the new one, so at most
        /// one device raises events into this window, then rebuilds the axis rows for the new
        /// device, or for none when it is null.
        /// </summary>
        static void DeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MMFMonitor monitor = d as MMFMonitor;

            if (e.OldValue is MotionDevice oldItem)
            {
                oldItem.OnGeometryChanged -= monitor.MotionDevice_OnGeometryChanged;
            }
            if (e.NewValue is MotionDevice newItem)
            {
                newItem.OnGeometryChanged += monitor.MotionDevice_OnGeometryChanged;
            }
            monitor.UpdatePositionStatusModel();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the rebuild synchronously on the window's thread, where the
        /// dependency properties and bound collections must be changed, and blocks the caller until
        /// it finishes.
        /// </summary>
        private void MotionDevice_OnGeometryChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(UpdatePositionStatusModel);
        }

        /// <summary>
        /// Replaces PositionStatusModel with a new instance instead of editing the old one; any
        /// null along the Device, aggregator or geometry chain makes the matching flags false
        /// through the == true comparisons.
        /// </summary>
        private void UpdatePositionStatusModel()
        {
            var axisList = Device?.GeometryAggregator?.GetInputMotionAxis(MotionTarget.Primary, false, true)?.ToList();

            // ShowSingleTL is true when any of the three TL axes is present, so a device with only
            // ExtraTLFrontMm shows both the "Yaw (TL)" row and the "TL front" row.
            PositionStatusModel = new MMFMonitorPositionStatusModel()
            {
                ShowPlatformSensor = Device?.GetGeometry(MotionTarget.Primary)?.HasHardwareMCReport  == true,

                ShowPitch = axisList?.Contains(MotionAxis.PitchDegrees) == true,
                ShowRoll = axisList?.Contains(MotionAxis.RollDegrees) == true,
                ShowHeave = axisList?.Contains(MotionAxis.HeaveMm) == true,
                ShowYaw = axisList?.Contains(MotionAxis.YawDegrees) == true,
                ShowFrontTL = axisList?.Contains(MotionAxis.ExtraTLFrontMm) == true,
                ShowRearTL = axisList?.Contains(MotionAxis.ExtraTLRearMm) == true,
                ShowSingleTL = axisList?.Contains(MotionAxis.ExtraTLDegrees) == true || axisList?.Contains(MotionAxis.ExtraTLFrontMm) == true || axisList?.Contains(MotionAxis.ExtraTLRearMm) == true,
                ShowDedicatedSurge = axisList?.Contains(MotionAxis.ExtraSurgeMm) == true,
                ShowDedicatedSurgeSecondary = axisList?.Contains(MotionAxis.ExtraSurgeSecondaryMm) == true,
                ShowDedicatedSway = axisList?.Contains(MotionAxis.ExtraSwayMm) == true,
                ShowDedicatedHeave = axisList?.Contains(MotionAxis.ExtraHeaveMm) == true,
                ShowDedicatedPitch = axisList?.Contains(MotionAxis.ExtraPitchDegrees) == true,
                ShowDedicatedRoll = axisList?.Contains(MotionAxis.ExtraRollDegrees) == true,
                ShowDedicatedYaw = axisList?.Contains(MotionAxis.ExtraYawDegrees) == true,
            };

            // The order of these calls fixes the display order; for example, a device using
            // PitchDegrees and ExtraTLRearMm gets the rows Pitch, Yaw (TL) and TL rear, in that
            // order.
            AddTargetPositionItem(PositionStatusModel.ShowPitch, "Pitch", "°", d => d.LastGeometryResultUI.MotionState.PitchDegrees);
            AddTargetPositionItem(PositionStatusModel.ShowRoll, "Roll", "°", d => d.LastGeometryResultUI.MotionState.RollDegrees);
            AddTargetPositionItem(PositionStatusModel.ShowHeave, "Heave", "mm", d => d.LastGeometryResultUI.MotionState.HeaveMm);
            AddTargetPositionItem(PositionStatusModel.ShowYaw, "Yaw", "°", d => d.LastGeometryResultUI.MotionState.YawDegrees);
            AddTargetPositionItem(PositionStatusModel.ShowSingleTL, "Yaw (TL)", "°", d => d.LastGeometryResultUI.MotionCompensationTLYaw);
            AddTargetPositionItem(PositionStatusModel.ShowFrontTL, "TL front", "mm", d => d.LastGeometryResultUI.MotionState.ExtraTLFrontMm);
            AddTargetPositionItem(PositionStatusModel.ShowRearTL, "TL rear", "mm", d => d.LastGeometryResultUI.MotionState.ExtraTLRearMm);

            AddTargetPositionItem(PositionStatusModel.ShowDedicatedSurge, "D. surge", "mm", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedSurge);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedSway, "D. sway", "mm", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedSway);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedHeave, "D. heave", "mm", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedHeave);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedSurgeSecondary, "D. secondary surge", "mm", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedSurgeSecondary);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedPitch, "D. pitch", "°", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedPitch);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedRoll, "D. roll", "°", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedRoll);
            AddTargetPositionItem(PositionStatusModel.ShowDedicatedYaw, "D. yaw", "°", d => d.LastGeometryResultUI.AggregatedMotionCompensationDedicatedYaw);

            // Fills the new rows right away, so they don't show empty values until the next timer
            // tick.
            UpdateTargetPositionValues();
        }
        /// <summary>
        /// Only the getter is stored here; it runs against the device each time
        /// UpdateTargetPositionValues runs.
        /// </summary>
        private void AddTargetPositionItem(bool isVisible, string label, string unit, Func<MotionDevice, double> valueGetter)
        {
            if (isVisible)
            {
                PositionStatusModel.TargetPositionItems.Add(new MMFMonitorTargetPositionItem(label, unit, valueGetter));
            }
        }
        /// <summary>
        /// Returns early when there is no device, no geometry result or no item list, so the stored
        /// getters never dereference a null LastGeometryResultUI or MotionState.
        /// </summary>
        private void UpdateTargetPositionValues()
        {
            if (Device?.LastGeometryResultUI?.MotionState == null || PositionStatusModel?.TargetPositionItems == null)
            {
                return;
            }

            foreach (var item in PositionStatusModel.TargetPositionItems)
            {
                item.UpdateValue(Device);
            }
        }

        /// <summary>
        /// Stops polling and detaches from the device's geometry event while the window is
        /// unloaded.
        /// </summary>
        private void MMFMonitor_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            if (Device != null)
            {
                Device.OnGeometryChanged -= MotionDevice_OnGeometryChanged;
            }
        }

        private void MMFMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        /// <summary>
        /// Opens the shared region afresh on every tick and disposes it at once, so no handle is
        /// held between ticks and a writer that closes the region is seen as disconnected on the
        /// next tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            UpdateTargetPositionValues();
            try
            {
                using (var mmfOver = MemoryMappedFileExtensions.TryOpenIfExists("Local\\motionRigPose",
                    MemoryMappedFileRights.ReadWrite, HandleInheritability.None))
                {
                    // A null result means no region with that name exists yet, which is shown as
                    // not connected.
                    if (mmfOver == null)
                    {
                        Model.IsConnected = false;
                        return;
                    }

                    using (MemoryMappedViewAccessor accessor = mmfOver.CreateViewAccessor(0, PoseSize))
                    {
                        // Copies PoseSize bytes from offset 0 into the struct; the writer must use
                        // the same field layout for these values to be meaningful.
                        accessor.Read<SixDofData>(0, out var data);
                        Model.sway = data.sway;
                        Model.surge = data.surge;
                        Model.heave = data.heave;

                        Model.yaw = data.yaw;
                        Model.roll = data.roll;
                        Model.pitch = data.pitch;

                        Model.IsConnected = true;
                    }
                }
            }
            catch
            {
                Model.IsConnected = false;
            }
        }

        public SixDofDataModel Model
        {
            get { return (SixDofDataModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public MMFMonitorPositionStatusModel PositionStatusModel
        {
            get { return (MMFMonitorPositionStatusModel)GetValue(PositionStatusModelProperty); }
            set { SetValue(PositionStatusModelProperty, value); }
        }
        /// <summary>
        /// Turns off the override that btnforce_Click and Ctrl+O turn on.
        /// </summary>
        private void DisableOverride_Click(object sender, RoutedEventArgs e)
        {
            Device.MotionCompensationOverride.OverrideMc = false;
        }

        /// <summary>
        /// Only starting the test requires the device to be enabled and resumed; stopping it just
        /// flips the flag.
        /// </summary>
        private async void ToggleRoll_click(object sender, RoutedEventArgs e)
        {
            if (!Device.QuickMotionTest.RollEnabled)
            {
                if (!await EnsureStarted())
                {
                    return;
                }
            }
            Device.QuickMotionTest.RollEnabled = !Device.QuickMotionTest.RollEnabled;
        }

        /// <summary>
        /// Returns false only when the user declines to enable the device; otherwise it awaits
        /// Enable when the device is disabled, clears any suspension, and returns true.
        /// </summary>
        private async Task<bool> EnsureStarted()
        {
            if (Device.IsEnabled == false)
            {
                var result = await SHMessageBox.Show(
                        $"The motion device needs to be enabled first.\r\n\r\nDo you want to enable it ?",
                        $"Test activation",
                        MessageBoxButton.YesNo, MessageBoxImage.Question);

                // SHMessageBox returns a Windows Forms DialogResult, so the answer is compared
                // with that type and not with the WPF MessageBoxResult.
                if (result != System.Windows.Forms.DialogResult.Yes)
                {
                    return false;
                }

                await Device.Enable(this);
            }

            if (Device.IsSuspended == true)
            {
                Device.IsSuspended = false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as ToggleRoll_click, applied to the pitch test.
        /// </summary>
        private async void TogglePitch_click(object sender, RoutedEventArgs e)
        {
            if (!Device.QuickMotionTest.PitchEnabled)
            {
                if (!await EnsureStarted())
                {
                    return;
                }
            }
            Device.QuickMotionTest.PitchEnabled = !Device.QuickMotionTest.PitchEnabled;
        }

        /// <summary>
        /// The visibility and width change happens in OpenPanelChanged, and the new state is saved
        /// by Persister_OnSave.
        /// </summary>
        private void TogglePanel_Click(object sender, RoutedEventArgs e)
        {
            OpenPanel = !OpenPanel;
        }

        private void clibrateSensor_Click(object sender, RoutedEventArgs e)
        {
            Device.WitMotionManager.Calibrate();
        }

        /// <summary>
        /// Flips the bound detail setting, which Persister_OnSave stores as ShowMoreDetails.
        /// </summary>
        private void MCDetailsToggle_Click(object sender, RoutedEventArgs e)
        {
            ShowMoreDetails = !ShowMoreDetails;
        }
    }
}
