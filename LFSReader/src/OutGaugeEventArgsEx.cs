using InSimDotNet.Out;
using System;

namespace LFSReader
{
    /// <summary>
    /// Mutable copy of an OutGauge packet, extended with a caller-defined AdditionalData payload of
    /// type T.
    /// </summary>
    public class OutGaugeEventArgsEx<T>
    {
        /// <summary>
        /// Copies every field, so the instance stays valid after the library reuses or discards the
        /// source event. The source must not be null.
        /// </summary>
        public OutGaugeEventArgsEx(OutGaugeEventArgs source)
        {

            Display1 = source.Display1;
            Clutch = source.Clutch;
            Brake = source.Brake;
            Throttle = source.Throttle;
            ShowLights = source.ShowLights;
            DashLights = source.DashLights;
            OilTemp = source.OilTemp;
            OilPressure = source.OilPressure;
            Display2 = source.Display2;
            Fuel = source.Fuel;
            Turbo = source.Turbo;
            RPM = source.RPM;
            Speed = source.Speed;
            PLID = source.PLID;
            Gear = source.Gear;
            Flags = source.Flags;
            Car = source.Car;
            Time = source.Time;
            EngTemp = source.EngTemp;
            ID = source.ID;
        }

        /// <summary>
        /// Parameterless constructor that leaves every field at its default. It is used for samples
        /// and by derived types.
        /// </summary>
        public OutGaugeEventArgsEx() { }

        /// <summary>
        /// Free slot for extra data. It is never set by the copy constructor.
        /// </summary>
        public T AdditionalData {get;set;}

        /// <summary>
        /// Gets the brake force.
        /// </summary>
        /// <value>
        /// The brake force.
        /// </value>
        public float Brake { get; set; }

        /// <summary>
        /// Gets the shortname of the car in use. "US", "FN", "MRT", etc
        /// </summary>
        /// <value>
        /// The car.
        /// </value>
        public string Car { get; set; }

        /// <summary>
        /// Gets the clutch strength.
        /// </summary>
        /// <value>
        /// The clutch.
        /// </value>
        public float Clutch { get; set; }

        /// <summary>
        /// Gets the dash lights. See DashLightFlags struct
        /// </summary>
        /// <value>
        /// The dash lights.
        /// </value>
        public DashLightFlags DashLights { get; set; }

        /// <summary>
        /// Gets the first 16 characters at the bottom left of the LFS dash screen.
        /// Typically what the player's option buttons are set to say.
        /// </summary>
        /// <value>
        /// The first display.
        /// </value>
        public string Display1 { get; set; }

        /// <summary>
        /// Gets the second 16 characters at the bottom left of the LFS dash screen.
        /// Typically when the player is being shown car control information
        /// </summary>
        /// <value>
        /// The second display.
        /// </value>
        public string Display2 { get; set; }
        /// <summary>
        /// The remaining unannotated values are copied unchanged from the OutGauge packet, with no
        /// unit conversion.
        /// </summary>
        public float EngTemp { get; set; }
        public OutGaugeFlags Flags { get; set; }
        public float Fuel { get; set; }
        /// <summary>
        /// Raw gear byte as sent by the game, with no offset applied here.
        /// </summary>
        public byte Gear { get; set; }

        /// <summary>
        /// Gets the client unique identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ID { get; set; }

        public float OilPressure { get; set; }
        public float OilTemp { get; set; }

        /// <summary>
        /// Gets the PLID of the player.
        /// </summary>
        /// <value>
        /// The player ID.
        /// </value>
        public byte PLID { get; set; }
        public float RPM { get; set; }


        /// <summary>
        /// Gets the dash lights that are actually shown on the dash. See the DashLights struct
        /// </summary>
        /// <value>
        /// The show lights.
        /// </value>
        public DashLightFlags ShowLights { get; set; }
        public float Speed { get; set; }
        public float Throttle { get; set; }
        /// <summary>
        /// Time as reported in the packet, not the local receive time.
        /// </summary>
        public TimeSpan Time { get; set; }
        public float Turbo { get; set; }
    }
}
