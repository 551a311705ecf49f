/*
 * Wraps the base class's actuator count in a settable property that raises a change notification
 * when the value actually changes, so bound editors see updates.
 */
using Simhub.Plugins.Motion.Models;
using System.Collections.Generic;

namespace SimHub.Plugins.Motion.Outputs.ActuatorOrdering
{
	public class ActuatorOrderingSettingsEditable : ActuatorOrderingSettings
	{
		public ActuatorOrderingSettingsEditable(int maxActuators, List<ActuatorRole> defaultRoles, OutputSettingsBase outputSettings, bool allowParkPosition) : base(maxActuators, defaultRoles, outputSettings, allowParkPosition)
		{
		}

		public ActuatorOrderingSettingsEditable(OutputSettingsBase outputSettings) : base(outputSettings)
		{
		}

		public int MaxActuatorsEx
		{
			get { return base.MaxActuators; }
			set
			{
				// Equal values are skipped, so assigning the current count raises no notification.
				if (MaxActuatorsEx != value)
				{
					base.MaxActuators = value;
					// The notification names MaxActuatorsEx, so bindings on this property refresh
					// after changes made here.
					OnPropertyChanged(nameof(MaxActuatorsEx));
				}
			}
		}
	}
}
