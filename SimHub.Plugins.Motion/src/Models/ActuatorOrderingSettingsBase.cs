/*
 * Settings base for outputs that drive ordered actuators. The constructor creates an
 * ActuatorOrderingSettings for the given actuator count, with an empty role list and this object
 * as owner. It subscribes to OrderingChanged, so any reordering pushes settings to the attached
 * output through ApplySettings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Outputs;
using SimHub.Plugins.Motion.Outputs.ActuatorOrdering;
using TaltaZa.Extensions;

namespace Simhub.Plugins.Motion.Models
{
    public class ActuatorOrderingSettingsBase : OutputSettingsBase, IActuatorOrderingSettings
    {
        public ActuatorOrderingSettingsBase(bool allowParkPosition, int actuatorsCount = 8)
        {
            this.ActuatorOrderingSettings = new ActuatorOrderingSettings(actuatorsCount, new List<ActuatorRole>(), this, allowParkPosition);
            this.ActuatorOrderingSettings.OrderingChanged += this.ActuatorOrderingSettings_OrderingChanged;
        }

        protected void ActuatorOrderingSettings_OrderingChanged(object sender, System.EventArgs e)
        {
            // While no output is attached, Output is null and a reordering does nothing.
            this.Output?.ApplySettings();
        }

        public ActuatorOrderingSettings ActuatorOrderingSettings
        {
            get => this.actuatorOrderingSettings;
            protected set
            {
                if (Equals(this.actuatorOrderingSettings, value))
                    return;

                this.actuatorOrderingSettings = value;
                this.OnPropertyChanged();
            }
        }

        private ActuatorOrderingSettings actuatorOrderingSettings;
    }
}
