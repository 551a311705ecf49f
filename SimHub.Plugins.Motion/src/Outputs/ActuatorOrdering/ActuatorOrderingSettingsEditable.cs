/*
 * Wraps the base actuator ordering settings and exposes the actuator count as a property that
 * raises a change notification under its own name when set to a new value.
 */
using System.Collections.Generic;
using Simhub.Plugins.Motion.Models;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering {
    public class ActuatorOrderingSettingsEditable : ActuatorOrderingSettings {
        public ActuatorOrderingSettingsEditable(int maxActuators, List<ActuatorRole> defaultRoles, OutputSettingsBase outputSettings, bool allowParkPosition) : base(maxActuators, defaultRoles, outputSettings, allowParkPosition) {
        }

        public ActuatorOrderingSettingsEditable(OutputSettingsBase outputSettings) : base(outputSettings) {
        }
        public int MaxActuatorsEx
        {
            get {
                return MaxActuators;
            }
            set {
                // Returns early on an unchanged value, so no assignment or change event happens
                // for a repeated set.
                if (MaxActuatorsEx == value)
                    return;
                MaxActuators = value;
                // The notification names MaxActuatorsEx, so listeners bound to this property see
                // the new count.
                OnPropertyChanged(nameof(MaxActuatorsEx));
            }

        }
    }

}
