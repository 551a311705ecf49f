/*
 * Provides the shared base for actuators: subclasses supply geometry, range and view creation
 * through the abstract members, while this class owns the top-link configuration, the motor
 * position and the change events. Edits made inside TopLinkConfig are forwarded as
 * TopLinksChanged. The other events fire only when a subclass calls the matching protected On...
 * method. When IsAutomaticPlacement is set, the placement data is left out of the JSON.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.ComponentModel;
using SimHub.Plugins.Motion.Geometry.Common.HitBoxes;
using HelixToolkit.Wpf;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators
{
    public abstract class ActuatorBase : IActuator, INotifyPropertyChanged
    {
        public abstract IActuatorView CreateView(Model3DGroup view, HelixViewport3D helixViewportMotorView, bool showDimensions, bool showHitBoxes);

        public abstract Point3D GetSingularityStartPosition();

        public abstract bool IsInvalid { get; }
        public abstract double ActuatorPositionPercent { get; }
        public abstract double GetUsagePercent();
        public abstract double GetActuatorRange();
        public abstract ActuatorMovementUnit GetActuatorMovementUnit();
        public abstract double GetCrankLength();

        /// <summary>
        /// The default returns null, so an actuator type that does not override this reports no
        /// hit-box result, and callers must accept null.
        /// </summary>
        public virtual CylinderToOBBResult GetDistanceToHitBox(OBB obb)
        {
            return null;
        }

        [JsonIgnore]
        public bool IsAutomaticPlacement {            
            get;
            set;
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize plus a property name by convention, so TopLinkConfig and
        /// MotorPosition are written only when placement is not automatic.
        /// </summary>
        public bool ShouldSerializeTopLinkConfig()
        {
            return !IsAutomaticPlacement;
        }
        public bool ShouldSerializeMotorPosition()
        {
            return !IsAutomaticPlacement;
        }
     

        /// <summary>
        /// It has a getter only and is created with the object, so the single subscription made in
        /// the constructor stays attached for the actuator's whole life.
        /// </summary>
        public TopLinkConfig TopLinkConfig { get; } = new TopLinkConfig();

        public ActuatorBase()
        {
            TopLinkConfig.PropertyChanged += OnTopLinkConfigPropertyChanged;
        }

        public event EventHandler MotorPositionChanged;
        public event EventHandler MotorRotationChanged;

        /// <summary>
        /// Any property change inside TopLinkConfig becomes one TopLinksChanged with empty args,
        /// and the changed property name is dropped.
        /// </summary>
        protected void OnTopLinkConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TopLinksChanged?.Invoke(this, EventArgs.Empty);

        }

        protected virtual void OnMotorPositionChanged()
        {
            MotorPositionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnMotorRotationChanged()
        {
            MotorRotationChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Nothing in this class calls this, so HitBoxResultUpdated fires only when a subclass
        /// does.
        /// </summary>
        protected virtual void OnDistanceToHitBoxChanged()
        {
            HitBoxResultUpdated?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event EventHandler TopLinksChanged;

        public int Index { get; set; }

        public event EventHandler HitBoxResultUpdated;

        /// <summary>
        /// Assigning MotorPosition raises no event by itself; MotorPositionChanged comes only from
        /// OnMotorPositionChanged.
        /// </summary>
        public Point3D MotorPosition { get; set; }
        [JsonIgnore]
        public double SingularityAngle { get; internal set; }
        [JsonIgnore]
        public double InitialSingularityAngle { get; internal set; }
        [JsonIgnore]
        public CylinderToOBBResult DistanceToHitBox { get; internal set; }
        [JsonIgnore]
        public CylinderToOBBResult InitialDistanceToHitBox { get; internal set; }
        /// <summary>
        /// Unlike the neighbouring results, this has no JsonIgnore, so it is written to JSON.
        /// </summary>
        public double DistanceToHitBoxSigned { get; internal set; }
    }
}
