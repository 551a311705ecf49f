using SimHub.Plugins.OutputPlugins.ControlRemapper.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using vJoyInterfaceWrap;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper
{
	/// <summary>
	/// Utility class to handle vJoy communication.
	/// </summary>
	public class RemapperVJoyOutput : IDisposable
	{
		/// <summary>
		/// Shared by all instances, so every instance talks to the same vJoy interface.
		/// </summary>
		private static vJoy vJoy = new vJoy();
		private VjdStat lastVjoyStatus = VjdStat.VJD_STAT_UNKN;
		private bool[] lastButtonsState = new bool[32 * 12];
		private Dictionary<Axis, double> lastAxisState= new Dictionary<Axis, double>();
		private int lastVjoyAcquired;
		private bool stateInitialized;
		private short? vJoyVersion;

		/// <summary>
		/// Main update function to process user defined values.
		/// </summary>
		/// <param name="vmapping"></param>
		/// <param name="mapping"></param>
		/// <param name="anyButtonChanged"></param>
		/// <param name="anyAxisChanged"></param>
		public void UpdateInputs(VJoyMapping vmapping, TargetControllerMapping mapping, bool anyButtonChanged, bool anyAxisChanged)
		{
			UpdateStatus(vmapping);

			int count = 0;

			// The first call sends every button and axis whatever the change flags say.
			if (!stateInitialized || anyButtonChanged)
			{
				foreach (ButtonMap button in mapping.Buttons)
				{
					// At most 128 mapped buttons are considered, the same count reported as
					// ConfiguredButtons before the device reports its own.
					if (count >= 128) break;

					//Update only buttons that are changed.
					if (lastButtonsState[button.ButtonId] != button.IsPressed)
					{
						Press(vmapping, (uint)vmapping.TargetVJoyId, (uint)button.ButtonId, button.IsPressed);
						lastButtonsState[button.ButtonId] = button.IsPressed;
					}
					count++;
				}
			}

			if (!stateInitialized || anyAxisChanged)
			{
				foreach (AxisOutputMap axis in mapping.Axis)
				{
					//Update only axes that are changed.
					var lastState = lastAxisState.GetValueOrDefault(axis.AxisName, axis.Centered ? 0 : -1);
					if (lastState != axis.OutputValue)
					{
						lastAxisState[axis.AxisName] = axis.OutputValue;
						SetAxis(vmapping, (uint)vmapping.TargetVJoyId, ToUsage(axis.AxisName), axis.OutputValue);
					}
				}
			}

			//Make sure it will update next time.
			stateInitialized = true;
		}

		private HID_USAGES ToUsage(Axis axisName)
		{
			switch (axisName)
			{
				case Axis.Rx:
					return HID_USAGES.HID_USAGE_RX;
				case Axis.Ry:
					return HID_USAGES.HID_USAGE_RY;
				case Axis.Rz:
					return HID_USAGES.HID_USAGE_RZ;
				case Axis.X:
					return HID_USAGES.HID_USAGE_X;
				case Axis.Y:
					return HID_USAGES.HID_USAGE_Y;
				case Axis.Z:
					return HID_USAGES.HID_USAGE_Z;
				default:
					// Any other axis is sent as the wheel axis.
					return HID_USAGES.HID_USAGE_WHL;
			}
		}

		/// <summary>
		/// Update the status in the mapping so the user can see it.
		/// </summary>
		private void UpdateStatus(VJoyMapping mapping)
		{
			mapping.IsVJoyInstalled = IsVjoyInstalled();
			mapping.ControllerStatus = Acquire(mapping, (uint)mapping.TargetVJoyId, false) ? ControllerStatus.Configured : ControllerStatus.Unconfigured;
		}

		/// <summary>
		/// Release the configured vjoy controller.
		/// </summary>
		private void ReleaseLastVjoy()
		{
			if (lastVjoyAcquired > 0)
			{
				//Reset all so SimHub does not freak.
				vJoy.ResetAll();
				vJoy.RelinquishVJD((uint)lastVjoyAcquired);
				lastVjoyStatus = VjdStat.VJD_STAT_UNKN;
				// -1 marks that no device is held, because every check tests for a value greater
				// than 0.
				lastVjoyAcquired = -1;
				lastAxisState.Clear();
			}
		}

		/// <summary>
		/// Acquire the vJoy controller.
		/// </summary>
		/// <param name="vmapping"></param>
		/// <param name="jid"></param>
		/// <param name="force"></param>
		/// <returns></returns>
		private bool Acquire(VJoyMapping vmapping, uint jid, bool force)
		{
			// Nothing to do if vJoy is not installed.
			if (!IsVjoyInstalled())
			{
				return false;
			}

			// Switching to another device id first releases the old one, which also clears the
			// axis cache and resets the status.
			if (lastVjoyAcquired > 0 && lastVjoyAcquired != jid)
			{
				//Release the controller so it's free for others.
				ReleaseLastVjoy();
			}

			// The device status is queried again only when forced or after a release has reset it
			// to unknown. UpdateStatus passes false and reuses the cached status, while Press and
			// SetAxis force a fresh query.
			if (force || lastVjoyStatus == VjdStat.VJD_STAT_UNKN)
			{
				lastVjoyStatus = vJoy.GetVJDStatus(jid);
				vmapping.ConfiguredButtons = 128;
				vmapping.VJoyIsMissing = false;
				vmapping.VJoyIsBusy = false;

				// Free?
				if (lastVjoyStatus == VjdStat.VJD_STAT_FREE)
				{
					//Acquire it and get the new status.
					vJoy.AcquireVJD(jid);
					lastVjoyStatus = vJoy.GetVJDStatus(jid);

					//Reset vauew from previous run.
					vJoy.ResetAll();
					//Reset state so we can read it, otherwise our state does not match the real value.
					lastButtonsState = new bool[32 * 12];
					vmapping.ConfiguredButtons = vJoy.GetVJDButtonNumber(jid);
				}

				//Is it still missing?
				if (lastVjoyStatus == VjdStat.VJD_STAT_MISS)
				{
					vmapping.VJoyIsMissing = true;
				}

				//Is it busy?
				if (lastVjoyStatus == VjdStat.VJD_STAT_BUSY)
				{
					vmapping.VJoyIsBusy = true;
				}

				//Update last acquired vjoy.
				lastVjoyAcquired = (int)jid;
			}

			//Only when owned we can write.
			return lastVjoyStatus == VjdStat.VJD_STAT_OWN;
		}

		/// <summary>
		/// Get the vJoy version and determine if the DLL is installed.
		/// </summary>
		/// <returns></returns>
		private bool IsVjoyInstalled()
		{
			if (vJoyVersion == null)
			{
				vJoyVersion = vJoy.GetvJoyVersion();
			}

			// A zero version is cached like any other value, so the driver is queried only once
			// per instance.
			vJoyVersion = vJoyVersion ?? 0;

			//Checking the version is not bullet proof but should work.
			return vJoyVersion != 0;
		}

		/// <summary>
		/// Press a vJoy button.
		/// </summary>
		/// <param name="mapping"></param>
		/// <param name="jid"></param>
		/// <param name="button"></param>
		/// <param name="state"></param>
		private void Press(VJoyMapping mapping, uint jid, uint button, bool state)
		{
			if (Acquire(mapping, jid, true))
			{
				// ButtonId is zero-based here but vJoy numbers buttons from 1, so ButtonId 0
				// becomes button 1.
				vJoy.SetBtn(state, jid, button + 1);
			}
		}

		/// <summary>
		/// Set a vJoy axis.
		/// </summary>
		/// <param name="mapping"></param>
		/// <param name="jid"></param>
		/// <param name="axis"></param>
		/// <param name="value"></param>
		private void SetAxis(VJoyMapping mapping, uint jid, HID_USAGES axis, double value)
		{
			if (Acquire(mapping, jid, true))
			{
				// Scales the output value to the axis range, for example 0.5 becomes 16383 and 1.0
				// becomes 32767; the fraction is truncated by the cast.
				vJoy.SetAxis((int)(value * 32767), jid, axis);
			}
		}

		#region IDisposable Support

		/// <summary>
		/// Dispose the vjoy controller.
		/// </summary>
		public void Dispose()
		{
			this.ReleaseLastVjoy();
		}

		#endregion IDisposable Support
	}
}
