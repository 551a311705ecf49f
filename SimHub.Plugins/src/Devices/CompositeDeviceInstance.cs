/*
 * Wraps a list of CompositableDeviceInstance children behind one DeviceInstance. Lifecycle calls,
 * settings, button actions and setting controls are passed to each child in list order, and the
 * composite's own state is derived from the children's states. The constructor must run first: it
 * points each child at this root and stores the list that every other method iterates. Settings
 * are saved as one JSON object keyed by each child's CompositeCode. DataUpdate treats children
 * differently only when both primary and secondary children are present.
 */
using Newtonsoft.Json.Linq;
using SerialDash;
using SimHub.Plugins.OutputPlugins.CommonDevices.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace SimHub.Plugins.Devices {
	public class CompositeDeviceInstance:DeviceInstance {
		public override void Init(PluginManager instance) {
			foreach(CompositableDeviceInstance dev in Devices) {
				dev.Init(instance);
			}
			base.Init(instance);
		}
		List<CompositableDeviceInstance> _devices = null;

		/// <summary>
		/// GetInstances yields the composite first, so it is filtered out to avoid this method
		/// calling itself without end. Returns the first non-null child descriptor, or null when no
		/// child has one.
		/// </summary>
		public override USBRequest GetDetectionDescriptor() =>
			GetInstances().Where(instance=>instance != this).Select(instance=>instance.GetDetectionDescriptor()).Where(descriptor=>descriptor != null).FirstOrDefault();

		public override void DataFrameDone(PluginManager pluginManager) {
			foreach(CompositableDeviceInstance dev in Devices) {
				dev.DataFrameDone(pluginManager);
			}
			base.DataFrameDone(pluginManager);
		}
		public override IEnumerable<DeviceInstance> GetInstances() {
			yield return this;
			foreach(CompositableDeviceInstance dev in Devices) {
				yield return dev;
			}
		}
		public override DeviceDescriptor DeviceDescriptor =>base.DeviceDescriptor;
		public override void EndExtensions(PluginManager pluginManager) {
			foreach(CompositableDeviceInstance dev in Devices) {
				dev.EndExtensions(pluginManager);
			}
			base.EndExtensions(pluginManager);
		}
		public override string CustomName =>base.CustomName;
		public override string AutomaticName {
			get {
				return null;
			}
		}
		public List<CompositableDeviceInstance> Devices {
			get {
				return _devices;
			}
			set {
				// List does not override Equals, so this is a reference check: assigning the same
				// list instance again raises no change notification.
				if(Equals(_devices,value))
					return;
				_devices=value;
				NotifyPropertyChanged();
			}
		}
		public CompositeDeviceInstance(params CompositableDeviceInstance[] devices) {
			foreach(CompositableDeviceInstance device in devices) {
				device.SetRootInstance(this);
			}
			Devices=devices.ToList();
		}
		public override void DataUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data) {
			// One or zero distinct IsPrimary values means all children share the same role, or
			// there are none. In that case each child is updated plainly and PrimaryDeviceMissing
			// is left untouched.
			if(Devices.Select(i => i.IsPrimary).Distinct().Count() <= 1) {
				foreach(CompositableDeviceInstance subdevice in Devices) {
					subdevice.DataUpdate(pluginManager,ref data);
				}
				return;
			}
			var primaries = Devices.Where(i => i.IsPrimary);
			var secondaries = Devices.Where(i => !i.IsPrimary);
			// Starts true and stays true only if every primary reads Connected after its own
			// update. For example, primaries Connected and Scanning give false.
			bool primariesAvailable = true;
			foreach(var primary in primaries) {
				UpdateSubDevice(primary, pluginManager, ref data);
				primariesAvailable = primariesAvailable && primary.GetDeviceState() == DeviceState.Connected;
			}
			foreach(var secondary in secondaries) {
				// A secondary is flagged PrimaryDeviceMissing only when some primary is not
				// connected and the secondary itself is not Connected. It is updated in both
				// branches.
				if(primariesAvailable || secondary.GetDeviceState() == DeviceState.Connected) {
					secondary.PrimaryDeviceMissing = false;
					UpdateSubDevice(secondary, pluginManager, ref data);
				} else {
					secondary.PrimaryDeviceMissing = !primariesAvailable;
					UpdateSubDevice(secondary, pluginManager, ref data);
				}
			}
		}
		private void UpdateSubDevice(CompositableDeviceInstance instance, PluginManager pluginManager, ref GameReaderCommon.GameData data) {
			// The state is read before and after the update so changes can be logged. Connected to
			// Scanning is logged as a lost device, and any other change as a status change.
			var oldState = instance.GetDeviceState();
			instance.DataUpdate(pluginManager, ref data);
			var newState = instance.GetDeviceState();
			if(oldState != newState) {
				if(oldState == DeviceState.Connected && newState == DeviceState.Scanning) {
					Logging.Current.Info($"Device lost : {RootInstance.MainDisplayName} - {instance.CompositeLabel} : {newState}");
				} else {
					Logging.Current.Info($"Device Status changed : {RootInstance.MainDisplayName} - {instance.CompositeLabel} : {newState}");
				}
			}
		}
		public override bool Enabled =>base.Enabled;
		public override bool Suspended =>base.Suspended;
		public override bool SuspendWhenMonitorIsOff =>base.SuspendWhenMonitorIsOff;
		public override void End() {
			// When any child is a StandardProtocolConnectionDevice, children are ended one at a
			// time with those devices sorted last (key 1 versus 0). Otherwise all children end in
			// parallel and End waits for all of them. Exceptions are logged for each child, so one
			// failure does not stop the rest.
			if(Devices.Any(device => device is SimHub.Plugins.OutputPlugins.CommonDevices.Devices.StandardProtocolConnectionDevice)) {
				foreach(var dev in (from d in Devices orderby d is SimHub.Plugins.OutputPlugins.CommonDevices.Devices.StandardProtocolConnectionDevice ? 1 : 0 select d)) {
					try {
						dev.EndExtensions(PluginManager.Instance);
						dev.End();
					} catch(Exception ex) {
						Logging.Current.Error(ex.ToString());
					}
				}
				return;
			}
			Task.WaitAll(Devices.Select(device => Task.Run(() => {
				try {
					device.EndExtensions(PluginManager.Instance);
					device.End();
				} catch(Exception ex) {
					Logging.Current.Error(ex.ToString());
				}
			})).ToArray());
		}
		public override IEnumerable<DynamicButtonAction> GetDynamicButtonActions() {
			foreach(CompositableDeviceInstance instance in Devices) {
				foreach(var action in instance.GetDynamicButtonActions()) {
					yield return action;
				}
			}
		}
		internal override void SerialPortCanBeScanned(object sender, SerialDashController.ScanArgs e) {
			foreach(CompositableDeviceInstance instance in Devices) {
				instance.SerialPortCanBeScanned(sender, e);
			}
		}
		public override JToken GetSettings(bool forTemplate, bool forDefaultSettings)
			=> GetSettings(forTemplate, forDefaultSettings, null);
		public override JToken GetSettings(bool forTemplate, bool forDefaultSettings, DeviceDefaultSettingsExportOptions defaultSettingsExportOptions) {
			Dictionary<string, JToken> settings = new Dictionary<string, JToken>();
			foreach(CompositableDeviceInstance dev in Devices) {
				var devSettings = dev.GetSettings(forTemplate, forDefaultSettings, defaultSettingsExportOptions);
				// Children returning null are left out of the object. A duplicate CompositeCode
				// would make Dictionary.Add throw.
				if(devSettings != null)
					settings.Add(dev.CompositeCode, devSettings);
			}
			return JToken.FromObject(settings);
		}
		public override void SetSettings(JToken settings, bool isDefault) {
			var old = settings.ToObject<Dictionary<string, JToken>>();
			foreach(CompositableDeviceInstance subdev in Devices) {
				// A child whose code is absent from the stored object falls back to its defaults.
				if(old.ContainsKey(subdev.CompositeCode))
					subdev.SetSettings(old[subdev.CompositeCode], isDefault);
				else
					subdev.LoadDefaultSettings();
			}
		}
		public override DeviceState GetDeviceState() {
			// For example, {Connected, Scanning} gives PartiallyConnected. An empty Devices list
			// gives Connected, since All is true on an empty sequence. A mix with no Connected
			// child that is not all Scanning falls through to Scanning.
			var states = Devices.Select(i => i.GetDeviceState());
			if(states.All(i => i == DeviceState.Connected))
				return DeviceState.Connected;
			else if(states.All(i => i == DeviceState.Scanning))
				return DeviceState.Scanning;
			else if(states.Any(i => i == DeviceState.Connected))
				return DeviceState.PartiallyConnected;
			return DeviceState.Scanning;
		}
		public override IEnumerable<DeviceSettingControl> GetSettingsControls() {
			foreach(CompositableDeviceInstance instance in Devices) {
				foreach(var ctrl in instance.GetSettingsControls()) {
					yield return ctrl;
				}
			}
		}
		public override void LoadDefaultSettings() {
			foreach(CompositableDeviceInstance instance in Devices) {
				instance.LoadDefaultSettings();
			}
		}
	}
}
