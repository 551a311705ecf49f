/*
 * Holds one dashboard's user settings as observable properties. Each setter compares the new value
 * with the stored one and returns early if nothing changed; otherwise it stores the value and
 * raises PropertyChanged so bound views refresh. The JsonIgnore properties (Controller,
 * ConnectedDevice and MapDecription) are runtime links that Json.NET leaves out, while the
 * remaining properties are written and read back by name. Value types compare with ==, strings
 * compare ordinally and reference properties compare with object.Equals.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System;

namespace SerialDash
{
    public class DashSettings : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Copies the delegate to a local before invoking it, so a handler that unsubscribes on
		/// another thread between the null check and the call cannot cause a
		/// NullReferenceException.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, eventArgs);
		}

        private string _deviceName;
		public string deviceName
		{
			get
			{
				return _deviceName;
			}
			set
			{
				// Ordinal comparison means a change only in letter case, such as "dash" to "Dash",
				// still counts as a change and raises the event.
				if (string.Equals(_deviceName, value, StringComparison.Ordinal))
				{
					return;
				}
				_deviceName = value;
				OnPropertyChanged(bl.deviceName);
			}
		}
        

        /// <summary>
        /// Its backing field is declared at the end of the class; it behaves like the other string
        /// settings.
        /// </summary>
        public string deviceUniqueId
        {
            get
            {
                return _deviceUniqueId;
            }
            set
            {
                if (string.Equals(_deviceUniqueId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deviceUniqueId = value;
                OnPropertyChanged(bl.deviceUniqueId);
            }
        }
        private int _displayModules;
        public int displayModules
        {
            get
            {
                return _displayModules;
            }
            set
            {
                if (_displayModules == value)
                {
                    return;
                }
                _displayModules = value;
                OnPropertyChanged(bl.displayModules);
            }
        }
        private bool _readButtons;
        public bool readButtons
        {
            get
            {
                return _readButtons;
            }
            set
            {
                if (_readButtons == value)
                {
                    return;
                }
                _readButtons = value;
                OnPropertyChanged(bl.readButtons);
            }
        }
        private bool _disabled;
        public bool disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                if (_disabled == value)
                {
                    return;
                }
                _disabled = value;
                OnPropertyChanged(bl.disabled);
            }
        }
        private int _rgbLeds;
		public int RgbLeds
		{
			get
			{
				return _rgbLeds;
			}
			set
			{
				if (_rgbLeds == value)
				{
					return;
				}
				_rgbLeds = value;
				OnPropertyChanged(bl.RgbLeds);
			}
		}

        /// <summary>
        /// Starts at 1 while the other numeric settings start at 0, so a new object, or one
        /// deserialized from JSON without this key, targets matrix 1.
        /// </summary>
        private int _targetRGBMatrix = 1;
        public int TargetRGBMatrix
        {
            get
            {
                return _targetRGBMatrix;
            }
            set
            {
                if (_targetRGBMatrix == value)
                {
                    return;
                }
                _targetRGBMatrix = value;
                OnPropertyChanged(bl.TargetRGBMatrix);
            }
        }

        private int _motors;
		public int Motors
		{
			get
			{
				return _motors;
			}
			set
			{
				if (_motors == value)
				{
					return;
				}
				_motors = value;
				OnPropertyChanged(bl.Motors);
			}
		}
        private int _speedLevel;
        public int speedLevel
        {
            get
            {
                return _speedLevel;
            }
            set
            {
                if (_speedLevel == value)
                {
                    return;
                }
                _speedLevel = value;
                OnPropertyChanged(bl.speedLevel);
            }
        }

        private SerialDashController _controller;
		/// <summary>
		/// Excluded from JSON and settable only inside the assembly, so the controller link is
		/// attached at runtime and never round-trips through saved settings.
		/// </summary>
		[JsonIgnore]
		public SerialDashController Controller
		{
			get
			{
				return _controller;
			}
			internal set
			{
				// object.Equals falls back to reference equality unless the type overrides Equals,
				// so assigning a different instance normally raises the event.
				if (Equals(_controller, value))
				{
					return;
				}
				_controller = value;
				OnPropertyChanged(bl.Controller);
			}
		}

        private DeviceDetails _connectedDevice;
        /// <summary>
        /// Runtime-only like Controller, but its setter is public, so code outside the assembly can
        /// swap the device.
        /// </summary>
        [JsonIgnore]
        public DeviceDetails ConnectedDevice
        {
            get
            {
                return _connectedDevice;
            }
            set
            {
                if (Equals(_connectedDevice, value))
                {
                    return;
                }
                _connectedDevice = value;
                OnPropertyChanged(bl.ConnectedDevice);
            }
        }

        private string _mapDecription;
		[JsonIgnore]
		public string MapDecription
		{
			get
			{
				return _mapDecription;
			}
			set
			{
				if (string.Equals(_mapDecription, value, StringComparison.Ordinal))
				{
					return;
				}
				_mapDecription = value;
				OnPropertyChanged(bl.MapDecription);
			}
		}

		private int _LcdRefreshSpeed;
		public int LCDRefreshSpeed
		{
			get
			{
				return _LcdRefreshSpeed;
			}
			set
			{
				if (_LcdRefreshSpeed == value)
				{
					return;
				}
				_LcdRefreshSpeed = value;
				OnPropertyChanged(bl.LCDRefreshSpeed);
			}
		}

		private string _deviceUniqueId;

    }
}
