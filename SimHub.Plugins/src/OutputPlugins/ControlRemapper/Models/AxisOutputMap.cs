/*
 * Describes an output axis mapping that is either one-sided or centered. A centered axis rests at
 * 0.5 and exposes two roles, the target role with " -" and " +" appended. A one-sided axis rests
 * at 0 under its single target role.
 */
using SimHub.Plugins.GenericResponseFilters;
using LiteDB;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class AxisOutputMap : AxisMap
    {
        private bool _Centered;

        public bool Centered
        {
            get => _Centered;
            set
            {
                if (_Centered == value) return;

                _Centered = value;
            }
        }

        /// <summary>
        /// Rescales the 0..1 output to -1..1 for display: 0.75 gives 0.5, 0.5 gives 0, 0 gives -1.
        /// </summary>
        [JsonIgnore]
        public double UIOutputValueCentered => (UIOutputValue - 0.5) * 2;

        /// <summary>
        /// Overridden only to attach JsonIgnore; the value still comes from the base class.
        /// </summary>
        [JsonIgnore]
        public override double UIOutputValue => base.UIOutputValue;

        [JsonIgnore]
        public bool IsRegistered { get; internal set; }

        public override void OnTargetRoleChanged()
        {
            base.OnTargetRoleChanged();
            // A role change marks the map as not registered, since its roles now carry the new
            // name.
            IsRegistered = false;
        }

        internal double getDefaultOutputValue() => Centered ? 0.5d : 0;

        public string GetMinusRole() => TargetRole + " -";

        public string GetPlusRole() => TargetRole + " +";

        /// <summary>
        /// Yields two roles when centered, e.g. "Steer -" and "Steer +" for target role "Steer",
        /// otherwise the target role alone.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetAllRoles()
        {
            if (Centered)
            {
                yield return GetMinusRole();
                yield return GetPlusRole();
            }
            else
            {
                yield return TargetRole;
            }
        }
    }
}
