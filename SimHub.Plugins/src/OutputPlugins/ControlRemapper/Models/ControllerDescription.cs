/*
 * Describes one game controller: its names, GUID, vendor and product IDs, interface path, and
 * virtual-joystick and XInput flags. Each setter ignores unchanged values, comparing strings
 * ordinally so a change in case alone still counts. It then raises PropertyChanged for itself and
 * for every computed display property built from it. DisplayName, ControllerFullName,
 * ControllerIDShort and ControllerIDText are computed on each read and are not saved. CopyFrom
 * updates an existing instance from another one and leaves CustomName as it was.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System;
using System.ComponentModel;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    [AddINotifyPropertyChangedInterface]
    public class ControllerDescription : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _ControllerName;
        public string ControllerName
        {
            get => _ControllerName;
            set
            {
                if (string.Equals(_ControllerName, value, StringComparison.Ordinal))
                    return;
                _ControllerName = value;
                RaisePropertyChanged(this, nameof(DisplayName));
                RaisePropertyChanged(this, nameof(ControllerFullName));
                RaisePropertyChanged(this, nameof(ControllerName));
            }
        }

        private string _CustomName;
        public string CustomName
        {
            get => _CustomName;
            set
            {
                if (string.Equals(_CustomName, value, StringComparison.Ordinal))
                    return;
                _CustomName = value;
                RaisePropertyChanged(this, nameof(DisplayName));
                RaisePropertyChanged(this, nameof(CustomName));
            }
        }

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // A non-blank CustomName takes precedence over ControllerName; either is trimmed,
                // and a null ControllerName becomes empty. For example, CustomName " Rig " with
                // VJoyId 2 gives "Rig #2", while VJoyId 0 or -1 adds no suffix.
                var name = string.IsNullOrWhiteSpace(CustomName) ? (ControllerName?.Trim() ?? "") : CustomName.Trim();
                return name + (VJoyId > 0 ? $" #{VJoyId}" : "");
            }
        }

        /// <summary>
        /// For example, ControllerName "Pedals" with Variant "Rev B" gives "Pedals - Rev B"; a null
        /// or empty Variant leaves just the name.
        /// </summary>
        [JsonIgnore]
        public string ControllerFullName => ControllerName + (string.IsNullOrEmpty(Variant) ? string.Empty : " - " + Variant);

        private Guid _ControllerID;
        public Guid ControllerID
        {
            get => _ControllerID;
            set
            {
                if (_ControllerID == value)
                    return;
                _ControllerID = value;
                RaisePropertyChanged(this, nameof(ControllerIDShort));
                RaisePropertyChanged(this, nameof(ControllerIDText));
                RaisePropertyChanged(this, nameof(ControllerID));
            }
        }

        /// <summary>
        /// Starts from the GUID's default hyphenated text and passes it to the imported TrimEnd
        /// extension with a fixed trailing group.
        /// </summary>
        [JsonIgnore]
        public string ControllerIDShort => ControllerID.ToString().TrimEnd("-444553540000", StringComparison.Ordinal);

        /// <summary>
        /// The IDs are written as uppercase hex padded to four digits: VendorID 255 and ProductId
        /// 4096 give "VID 0x00FF, PID 0x1000".
        /// </summary>
        [JsonIgnore]
        public string ControllerIDText => ControllerIDShort + ", VID 0x" + string.Format("{0:X}", VendorID).PadLeft(4, '0') + ", PID 0x" + string.Format("{0:X}", ProductId).PadLeft(4, '0');

        private int _ProductId;
        public int ProductId
        {
            get => _ProductId;
            set
            {
                if (_ProductId == value)
                    return;
                _ProductId = value;
                RaisePropertyChanged(this, nameof(ControllerIDText));
                RaisePropertyChanged(this, nameof(ProductId));
            }
        }

        private int _VendorID;
        public int VendorID
        {
            get => _VendorID;
            set
            {
                if (_VendorID == value)
                    return;
                _VendorID = value;
                RaisePropertyChanged(this, nameof(ControllerIDText));
                RaisePropertyChanged(this, nameof(VendorID));
            }
        }

        private string _Variant;
        public string Variant
        {
            get => _Variant;
            set
            {
                if (string.Equals(_Variant, value, StringComparison.Ordinal))
                    return;
                _Variant = value;
                RaisePropertyChanged(this, nameof(ControllerFullName));
                RaisePropertyChanged(this, nameof(Variant));
            }
        }

        string _InterfacePath;
        public string InterfacePath
        {
            get => _InterfacePath;
            set
            {
                if (string.Equals(_InterfacePath, value, StringComparison.Ordinal))
                    return;

                _InterfacePath = value;
                RaisePropertyChanged(this, nameof(InterfacePath));

            }
        }
        /// <summary>
        /// Starts at -1, so a new description counts as not a virtual joystick until a VJoyId is
        /// assigned.
        /// </summary>
        int _VJoyId = -1;

        /// <summary>
        /// -1 when it's not a vjoy, otherwise between 0 and ...; 0 is for the first/main vjoy and all other values are for auxiliary VJoy.
        /// </summary>
        public int VJoyId
        {
            get => _VJoyId;
            set
            {
                if (_VJoyId == value)
                    return;
                _VJoyId = value;
                RaisePropertyChanged(this, nameof(DisplayName));
                RaisePropertyChanged(this, nameof(VJoyId));
            }
        }

        [JsonIgnore]
        bool _IsVJoySimHubDriven;
        [JsonIgnore]
        public bool IsVJoySimHubDriven
        {
            get => _IsVJoySimHubDriven;
            // This flag and IsXInput can only be set inside this assembly; outside callers change
            // them through CopyFrom.
            internal set
            {
                if (_IsVJoySimHubDriven == value)
                    return;

                _IsVJoySimHubDriven = value;

                RaisePropertyChanged(this, nameof(IsVJoySimHubDriven));
            }
        }

        bool _IsXInput;
        public bool IsXInput
        {
            get => _IsXInput;
            internal set
            {
                if (_IsXInput == value)
                    return;

                _IsXInput = value;

                RaisePropertyChanged(this, nameof(IsXInput));
            }
        }

        public bool ShouldSerializeVjoyId()
        {
            return VJoyId >= 0;
        }

        public void CopyFrom(ControllerDescription controller)
        {
            // Every value goes through its setter, so only the fields that differ raise
            // notifications; the target keeps its own CustomName.
            ControllerName = controller.ControllerName;
            ControllerID = controller.ControllerID;
            VendorID = controller.VendorID;
            ProductId = controller.ProductId;
            Variant = controller.Variant;
            InterfacePath = controller.InterfacePath;
            VJoyId = controller.VJoyId;
            IsVJoySimHubDriven = controller.IsVJoySimHubDriven;
            IsXInput = controller.IsXInput;
        }

        /// <summary>
        /// The sender is passed in explicitly; every caller in this class passes this.
        /// </summary>
        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }
    }
}
