/*
 * Shows a draggable window that tells which motion axes a device drives, by turning the device's
 * geometry into show and hide flags on a PositionStatusModel. Setting MotionDevice unsubscribes
 * from the old device's OnGeometryChanged, subscribes to the new one and fills the model. Each
 * later geometry change replaces the model with a fresh one and fills it again. Closing the window
 * drops the subscription.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;

using System;
using System.Linq;
using System.Windows;

namespace SimHub.Plugins.Motion.UI.CompactView
{
    /// <summary>
    /// Logique d'interaction pour PositionStatus.xaml
    /// </summary>
    public partial class PositionStatus : SHMetroWindow
    {
        /// <summary>
        /// The change callback must run the unsubscribe before MotionDeviceChanged, otherwise a
        /// replaced device would keep calling into this window; the handler is a method group, so
        /// removing it matches the delegate added earlier.
        /// </summary>
        public static readonly DependencyProperty MotionDeviceProperty = DependencyProperty.Register(nameof(MotionDevice),
    typeof(Simhub.Plugins.Motion.Settings.MotionDevice), typeof(PositionStatus), new PropertyMetadata(null, (s, e) =>
    {
        var oldDevice = e.OldValue as Simhub.Plugins.Motion.Settings.MotionDevice;
        if (oldDevice != null)
        {
            oldDevice.OnGeometryChanged -= (s as PositionStatus).MotionDevice_OnGeometryChanged;
        }
        (s as PositionStatus).MotionDeviceChanged();
    }));

        public static readonly DependencyProperty PositionStatusModelProperty = DependencyProperty.Register(nameof(PositionStatusModel),
typeof(PositionStatusModel), typeof(PositionStatus), new PropertyMetadata(null));


        /// <summary>
        /// Starts with an empty model so bindings have an object with every flag false before any
        /// device is set.
        /// </summary>
        public PositionStatus()
        {
            InitializeComponent();
            MouseDown += PositionStatus_MouseDown;
            // Removes the geometry handler from whatever device is set when the window closes, so
            // the device no longer holds this window through its event.
            Closed += (sender, args) =>
            {
                if (MotionDevice != null)
                {
                    MotionDevice.OnGeometryChanged -= MotionDevice_OnGeometryChanged;
                }
            };
            PositionStatusModel = new PositionStatusModel();
        }

        /// <summary>
        /// Only the left button starts a window drag; DragMove must be called while that button is
        /// down.
        /// </summary>
        private void PositionStatus_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        public Simhub.Plugins.Motion.Settings.MotionDevice MotionDevice
        {
            get { return (Simhub.Plugins.Motion.Settings.MotionDevice)GetValue(MotionDeviceProperty); }
            set { SetValue(MotionDeviceProperty, value); }
        }

        /// <summary>
        /// A null device gives a blank model and no subscription. Any other device is subscribed
        /// and read at once, writing the flags into the current model, since UpdateModel assigns
        /// every one of them.
        /// </summary>
        private void MotionDeviceChanged()
        {
            if (MotionDevice == null)
            {
                PositionStatusModel = new PositionStatusModel();
                return;
            }
            MotionDevice.OnGeometryChanged += MotionDevice_OnGeometryChanged;
            UpdateModel();
        }

        /// <summary>
        /// A new model object replaces the old one so bindings to PositionStatusModel are
        /// refreshed, then the flags are filled from the changed geometry.
        /// </summary>
        private void MotionDevice_OnGeometryChanged(object sender, EventArgs e)
        {
            PositionStatusModel = new PositionStatusModel();
            UpdateModel();
        }

        /// <summary>
        /// Each flag is true when the aggregator's input axis list for the given target contains
        /// the matching MotionAxis value. All 21 flags of the model are assigned here, so none
        /// keeps a value from an earlier device.
        /// </summary>
        private void UpdateModel()
        {
            var primary = MotionDevice.GeometryAggregator.GetInputMotionAxis(Models.MotionTarget.Primary, false, true);
            PositionStatusModel.ShowYaw = primary.Contains(Models.MotionAxis.YawDegrees);
            PositionStatusModel.ShowPitch = primary.Contains(Models.MotionAxis.PitchDegrees);
            PositionStatusModel.ShowRoll = primary.Contains(Models.MotionAxis.RollDegrees);

            PositionStatusModel.ShowSway = primary.Contains(Models.MotionAxis.SwayMm);
            PositionStatusModel.ShowSurge = primary.Contains(Models.MotionAxis.SurgeMm);
            PositionStatusModel.ShowHeave = primary.Contains(Models.MotionAxis.HeaveMm);

            PositionStatusModel.ShowDedicatedSurge = primary.Contains(Models.MotionAxis.ExtraSurgeMm);
            PositionStatusModel.ShowDedicatedSurgeSecondary = primary.Contains(Models.MotionAxis.ExtraSurgeSecondaryMm);
            PositionStatusModel.ShowDedicatedSway = primary.Contains(Models.MotionAxis.ExtraSwayMm);
            PositionStatusModel.ShowDedicatedHeave = primary.Contains(Models.MotionAxis.ExtraHeaveMm);
            PositionStatusModel.ShowDedicatedPitch = primary.Contains(Models.MotionAxis.ExtraPitchDegrees);
            PositionStatusModel.ShowDedicatedRoll = primary.Contains(Models.MotionAxis.ExtraRollDegrees);
            PositionStatusModel.ShowDedicatedYaw = primary.Contains(Models.MotionAxis.ExtraYawDegrees);

            PositionStatusModel.ShowBeltLeft = primary.Contains(Models.MotionAxis.ExtraBeltTensionerLeftPercent);
            PositionStatusModel.ShowBeltRight = primary.Contains(Models.MotionAxis.ExtraBeltTensionerRightPercent);
            PositionStatusModel.ShowBeltCenter = primary.Contains(Models.MotionAxis.ExtraBeltTensionerCenterPercent);
            // Summary flag for the belt group: with only ExtraBeltTensionerLeftPercent listed,
            // ShowBeltLeft and ShowBelt become true and the other two belt flags stay false.
            PositionStatusModel.ShowBelt = PositionStatusModel.ShowBeltLeft || PositionStatusModel.ShowBeltRight || PositionStatusModel.ShowBeltCenter;

            PositionStatusModel.ShowSingleTL = primary.Contains(Models.MotionAxis.ExtraTLDegrees);
            PositionStatusModel.ShowDualTL = primary.Contains(Models.MotionAxis.ExtraTLFrontMm);

            // The secondary target is checked only for pitch and roll; its other axes are never
            // shown.
            var secondary = MotionDevice.GeometryAggregator.GetInputMotionAxis(Models.MotionTarget.Secondary, false, true);
            PositionStatusModel.ShowSecondaryPitch = secondary.Contains(Models.MotionAxis.PitchDegrees);
            PositionStatusModel.ShowSecondaryRoll = secondary.Contains(Models.MotionAxis.RollDegrees);

        }

        /// <summary>
        /// Click handler that clears the overflow hit counters kept by the device's geometry
        /// aggregator.
        /// </summary>
        private void SHLinkButton_Click(object sender, RoutedEventArgs e)
        {
            MotionDevice.GeometryAggregator.ResetOverflowHitCounters();
        }

        public PositionStatusModel PositionStatusModel
        {
            get { return (PositionStatusModel)GetValue(PositionStatusModelProperty); }
            set { SetValue(PositionStatusModelProperty, value); }
        }

    }
}
