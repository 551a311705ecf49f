/*
 * Gathers the associated Bluetooth and Govee light devices and presents all their capture areas as
 * one flat list to the area container base class. Any change to the Devices collection rebuilds
 * that list, hooks each area's size and group events and calls SetFinalSize. A size change on any
 * area calls SetFinalSize again. Selection state (selected device, focused area) is not saved and
 * only decides what FocusedAreas returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Simhub.Plugins.SimuLight.Core.Colors;
using Simhub.Plugins.SimuLight.UI;
using SimHub.Bluetooth;

namespace Simhub.Plugins.SimuLight.Models
{
	public class BluetoothSettings : AreaContainerBase, INotifyPropertyChanged
	{


		public ColorProcessor ColorProcessor { get; } = new();
		public SceneCorrectionSettings SceneCorrectionSettings { get; } = new();

		public PlacementGrid PlacementGrid { get; } = new();


		#region Devices

		[JsonIgnore]
		private ObservableCollection<CaptureArea> Areas { get; } = [];

		public ObservableCollection<ILightDevice> Devices { get; } = [];

		#endregion

		public BluetoothSettings()
		{
			Devices.CollectionChanged += Devices_CollectionChanged;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region ShowOnlySelectedDeviceAreas

		private bool _showOnlySelectedDeviceAreas;

		public bool ShowOnlySelectedDeviceAreas
		{
			get { return _showOnlySelectedDeviceAreas; }
			set
			{
				if (_showOnlySelectedDeviceAreas == value) return;
				_showOnlySelectedDeviceAreas = value;
				OnPropertyChanged(nameof(FocusedAreas));
				OnPropertyChanged();
			}
		}

		#endregion

		#region IsEnabled

		private bool _isEnabled;

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				if (_isEnabled == value) return;
				_isEnabled = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Events

		private void Devices_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateAreaList();
		}

		private void UpdateAreaList()
		{
			Areas.Clear();
			foreach (var device in Devices)
			{
				foreach (var area in device.AllAreas)
				{
					Areas.Add(area);
					// Unsubscribing first means a rebuild never attaches the same handler twice to
					// an area that was already listed.
					area.SizeChanged -= CaptureArea_SizeChanged;
					area.SizeChanged += CaptureArea_SizeChanged;
					area.GroupChanged -= CaptureArea_GroupChanged;
					area.GroupChanged += CaptureArea_GroupChanged;
				}
			}
			SetFinalSize(Size.Empty);
		}

		private void CaptureArea_GroupChanged(object? sender, EventArgs e)
		{
		}

		private void CaptureArea_SizeChanged(object? sender, EventArgs e)
		{
			SetFinalSize(Size.Empty);
		}


		internal void AddBtDevice(BTDevice device)
		{
			lock (GetLockObject())
			{
				// Duplicates are detected by Bluetooth address while holding the lock from
				// GetLockObject.
				if (!Devices.OfType<AssociatedBTDevice>().Any(i => i.BluetoothAdress == device.BluetoothAdress))
					Devices.Add(
						new AssociatedBTDevice()
						{
							Name = device.Name,
							Services = device.Services,
							BluetoothAdress = device.BluetoothAdress,
							DiscriminatingServiceUUId = device.DiscriminatingServiceUUId
						}
					);
			}
		}

		internal void AddGoveeDevice(SimHub.Plugins.UI.DeviceScannerModels.ListedDevice<Govee.Models.GoveeDevice> device)
		{
			lock (GetLockObject())
			{
			// Govee devices are matched by the scanner's UniqueId. The new entry gets the scanned
			// device's segment count, so its capture areas are built at once.
			if (!Devices.OfType<AssociatedGoveeDevice>().Any(i => i.ID == device.UniqueId))
				Devices.Add(
					new AssociatedGoveeDevice(device.Device.SegmentsCount)
					{
						Name = device.Name,
						Description = device.Description,
						ID = device.UniqueId
					}
				);
			}
		}

		#endregion

		public override IEnumerable<CaptureArea> GetAreas()
		{
			return this.Areas;
		}

		[JsonIgnore]
		public IEnumerable<CaptureArea> Area => Areas;

		[JsonIgnore]
		private ILightDevice? _selectedDevice;

		[JsonIgnore]
		public ILightDevice? SelectedDevice
		{
			get => _selectedDevice;
			set
			{
				// Unlike the other setters there is no equality check, so assigning the same
				// device still raises both notifications.
				_selectedDevice = value;
				OnPropertyChanged(nameof(FocusedAreas));
				OnPropertyChanged();
			}
		}

		#region FocusedArea

		[JsonIgnore]
		private CaptureArea? _focusedArea;

		[JsonIgnore]
		public CaptureArea? FocusedArea
		{
			get { return _focusedArea; }
			internal set
			{
				if (Equals(_focusedArea, value)) return;
				_focusedArea = value;
				OnPropertyChanged(nameof(FocusedAreas));
				OnPropertyChanged();
			}
		}

		#endregion

		public IEnumerable<CaptureArea>? FocusedAreas
		{
			get
			{
				// Priority: the focused area alone; otherwise, when ShowOnlySelectedDeviceAreas is
				// set, the selected device's areas (null if none is selected); otherwise null.
				if (FocusedArea != null)
					return new List<CaptureArea> { FocusedArea };
				if (ShowOnlySelectedDeviceAreas)
					return SelectedDevice?.AllAreas;
				
				return null;
			}
		}
	}


}
