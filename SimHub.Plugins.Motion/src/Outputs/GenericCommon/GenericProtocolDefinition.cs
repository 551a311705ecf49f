/*
 * Holds a generic motion protocol: start and stop commands that can wait for a reply, an update
 * command that accepts axis values, and the axis resolution and format values. The constructor
 * makes the definition the Owner of all three commands, which is how their editors reach back to
 * it. Property setters raise PropertyChanged only on real changes.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.SettingsBuilderModule;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class GenericProtocolDefinition : IGenericProtocolDefinition, INotifyPropertyChanged
    {
        
        #region Handshake properties

        /// <summary>
        /// Command to be send on initialisation, to sdtart handshake
        /// </summary>
        public GenericCommandWithResponse StartCommand { get; } = new(false)
        {
            CommandDelay = 0
        };

        #endregion

        #region Generic process 

        /// <summary>
        /// Command to update your actuators position
        /// </summary>
        public GenericCommand UpdateCommand { get; } = new(true);

        #endregion

        #region Shutdown properties

        /// <summary>
        /// Return to rest position command
        /// </summary>
        public GenericCommandWithResponse StopCommand { get; } = new(false)
        {
            CommandDelay = 0
        };

        #endregion

        /// <summary>
        /// Sets Owner on each command so their editors can read the definition for the settings and
        /// actuator dialogs.
        /// </summary>
        public GenericProtocolDefinition()
        {
            StartCommand.Owner = this;
            UpdateCommand.Owner = this;
            StopCommand.Owner = this;
        }


        private int _axisResolution = 16;

        public int AxisResolution
        {
            get => _axisResolution;
            set
            {
                if (_axisResolution == value)
                {
                    return;
                }

                // AxisRangeDescription is derived from AxisResolution, so its change is raised
                // too, letting bound text refresh.
                _axisResolution = value;
                OnPropertyChanged(nameof(AxisRangeDescription));
                OnPropertyChanged(nameof(AxisResolution));
            }
        }

        /// <summary>
        /// Not serialized, since it is recomputed from AxisResolution on each read.
        /// </summary>
        [JsonIgnore]
        public string AxisRangeDescription
        {
            get
            {
                // For 16 bits: range 0 to 65535, center (int)(65536 / 2 - 1) = 32767, and
                // Ceiling(16 / 8) = 2 bytes; for 12 bits: 0 to 4095, center 2047, 2 bytes.
                return $"{AxisResolution} bits range :  0 to {Math.Pow(2, AxisResolution) - 1}" +
                       $"\r\nCenter value :  {(int)(Math.Pow(2, AxisResolution) / 2 - 1)}" +
                       $"\r\nBinary representation : {(int)Math.Ceiling(AxisResolution / 8d)} bytes";
            }
        }

        private AxisFormat _axisFormat = AxisFormat.Binary;

        public AxisFormat AxisFormat
        {
            get => _axisFormat;
            set
            {
                if (_axisFormat == value)
                {
                    return;
                }

                _axisFormat = value;
                OnPropertyChanged(nameof(AxisFormat));
            }
        }

        /// <summary>
        /// Always null, so the text box's settings submenus do not appear for commands owned by
        /// this definition.
        /// </summary>
        public SettingsBuilder SettingsBuilder => null;

        public void RaiseDefinitionChanged()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
