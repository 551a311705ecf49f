using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.SettingsBuilderModule;
using System;
using System.Collections.ObjectModel;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2
{
    /// <summary>
    /// Exposes the live settings and runtime motor telemetry of an SMC3 V2
    /// output device.
    /// </summary>
    public interface ISMC3OutputV2 : IMotionOutput, IDisposable, IAbstractSerialize
    {
        /// <summary>
        /// Gets the editable SMC3 settings of the device.
        /// </summary>
        SMC3_V2OutputSettingsBase SMC3Settings { get; }

        /// <summary>
        /// Gets a runtime snapshot of the motor states managed by the device.
        /// </summary>
        ObservableCollection<MotorState> MotorStates { get; }
    }
}
