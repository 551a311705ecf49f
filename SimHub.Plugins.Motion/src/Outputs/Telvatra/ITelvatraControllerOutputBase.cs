/*
 * Combines IMotionOutput, IDisposable and IAbstractSerialize, and adds settable
 * TelvatraFirmwareData.
 */
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.SettingsBuilderModule;
using System;

namespace SimHub.Plugins.Motion.Outputs.Telvatra
{
	public interface ITelvatraControllerOutputBase : IMotionOutput, IDisposable, IAbstractSerialize
	{
		TelvatraFirmwareData TelvatraFirmwareData { get;  set; }
	}
}
