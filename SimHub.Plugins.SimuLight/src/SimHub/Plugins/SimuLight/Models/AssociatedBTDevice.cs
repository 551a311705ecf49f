/*
 * Drives one Bluetooth light as a device with a single capture area. It stores the Bluetooth
 * address, the discovered GATT services and an exit color as serializable state. SetColors creates
 * a Bluetooth proxy on demand, choosing the proxy type from DiscriminatingServiceUUId, and on each
 * call sends it the exit color, the white mode and the first color result. Dispose and Stop
 * release the proxy, so the next SetColors call builds a new one. ProfileChanged replaces the
 * capture area with the one the active profile stores under this device's Id.
 */
using Newtonsoft.Json;
using SimHub.Bluetooth;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.SimuLight.Models
{
    public class AssociatedBTDevice : LightDeviceBase, IExitColor
    {
        private ulong bluetoothAdress;
        private List<BTGattService> services = new List<BTGattService>();
        private Color exitColor = Color.Black;
        private IBluetoothLightDeviceProxy controller;
        /// <summary>
        /// Default area, used until ProfileChanged takes one from a profile; Width, Height, Top and
        /// Left are all 0.2.
        /// </summary>
        private CaptureArea captureArea = new CaptureArea { Width = 0.2, Height = 0.2, Top = 0.2, Left = 0.2 };
        private Guid discriminatingServiceUUId;

        public AssociatedBTDevice()
        {
        }

        public Color ExitColor
        {
            get { return this.exitColor; }
            set
            {
                if (this.exitColor == value)
                {
                    return;
                }

                this.exitColor = value;
                this.RaisePropertyChanged(nameof(ExitColor));
            }
        }

        /// <summary>
        /// Not serialized, because it is recomputed from BluetoothAdress on every read.
        /// </summary>
        [JsonIgnore]
        public override string Description
        {
            get { return AddressDescriptionHelper.FromAddress(this.BluetoothAdress); }
        }

        public ulong BluetoothAdress
        {
            get { return this.bluetoothAdress; }
            set
            {
                if (this.bluetoothAdress == value)
                {
                    return;
                }

                this.bluetoothAdress = value;
                // Description is derived from the address, so its change is announced together
                // with the address change.
                this.RaisePropertyChanged(nameof(Description));
                this.RaisePropertyChanged(nameof(BluetoothAdress));
            }
        }

        public List<BTGattService> Services
        {
            get { return this.services; }
            set
            {
                if (Equals(this.services, value))
                {
                    return;
                }

                this.services = value;
                this.RaisePropertyChanged(nameof(Services));
            }
        }

        /// <summary>
        /// Not serialized; the proxy is only created at runtime by SetColors.
        /// </summary>
        [JsonIgnore]
        public IBluetoothLightDeviceProxy Controller
        {
            get { return this.controller; }
            internal set
            {
                if (Equals(this.controller, value))
                {
                    return;
                }

                this.controller = value;
                this.RaisePropertyChanged(nameof(Controller));
            }
        }

        public CaptureArea CaptureArea
        {
            get { return this.captureArea; }
            private set
            {
                if (Equals(this.captureArea, value))
                {
                    return;
                }

                this.captureArea = value;
                // AllAreas and AreasGroups are rebuilt from CaptureArea on every read, so
                // listeners are told that both changed as well.
                this.RaisePropertyChanged(nameof(AllAreas));
                this.RaisePropertyChanged(nameof(AreasGroups));
                this.RaisePropertyChanged(nameof(CaptureArea));
            }
        }


        public override void ProfileChanged()
        {
            base.ProfileChanged();
            if (AreaProfile != null)
            {
                // If the profile already holds an area for this Id, that one is reused; otherwise
                // the factory's result, made from the current area, is added and used.
                var newArea = AreaProfile.SingleAreas.GetOrAdd(Id, () =>
                {
                    return CaptureArea.JsonCloneSimple();
                });

                this.CaptureArea = newArea;
                this.RaiseAllAreasChanged();
            }
        }

        public Guid DiscriminatingServiceUUId
        {
            get { return this.discriminatingServiceUUId; }
            internal set
            {
                if (this.discriminatingServiceUUId == value)
                {
                    return;
                }

                this.discriminatingServiceUUId = value;
                this.RaisePropertyChanged(nameof(DiscriminatingServiceUUId));
            }
        }

        public override void Dispose()
        {
            // The proxy is detached before it is disposed, so the change notification fires and
            // later readers see null rather than a disposed proxy.
            var c = this.Controller;

            this.Controller = null;

            c?.Dispose();

            IsConnected = false;
        }

        public override void Stop()
        {
            this.Dispose();
        }

        protected override void OnNameChanged()
        {
            // Keeps the single area's title in step with the device name.
            this.CaptureArea.Title = this.Name;
        }

        /// <summary>
        /// Returns a new one-element list on every read, so adding to or removing from it changes
        /// nothing on the device.
        /// </summary>
        [JsonIgnore]
        public override IList<CaptureArea> AllAreas => new List<CaptureArea> { CaptureArea };

        /// <summary>
        /// A single group with a null title that wraps AllAreas.
        /// </summary>
        [JsonIgnore]
        public override IList<CaptureAreaGroup> AreasGroups => new List<CaptureAreaGroup> { new CaptureAreaGroup(null, this.AllAreas) };

        public override void SetColors(IList<ColorResult> colors)
        {
            // The proxy is created on the first call and again after each Dispose. A device whose
            // discriminating service UUID equals the fixed value gets BluetoothLightDeviceProxy_2;
            // any other device gets BluetoothLightDeviceProxy.
            if (this.Controller == null)
            {
                if (this.DiscriminatingServiceUUId == Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"))
                {
                    this.Controller = new BluetoothLightDeviceProxy_2(this.BluetoothAdress, this.ExitColor.ToMediaColor());
                }
                else
                {
                    this.Controller = new BluetoothLightDeviceProxy(this.BluetoothAdress, this.ExitColor.ToMediaColor());
                }
            }

            // Exit color and white mode are pushed on every call, so settings edited while running
            // also reach a proxy that already exists.
            this.Controller.ExitColor = this.ExitColor.ToMediaColor();

            this.Controller.SetMode(CaptureArea.UseWhite);

            // The device has one capture area, so only the first color result is sent.
            Controller.SendColor(colors.FirstOrDefault().Color.ToMediaColor());

            // After each send, IsConnected is taken from the proxy.
            this.IsConnected = this.Controller.Connected;
        }
    }
}
