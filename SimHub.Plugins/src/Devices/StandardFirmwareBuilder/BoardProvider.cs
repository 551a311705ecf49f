/*
 * Defines a fixed list of Arduino boards that the standard firmware can target. ArduinoBoard holds
 * the build and upload settings for one board. BoardProvider.GetBoards builds a new list of seven
 * preset entries on every call, so a caller that edits or reorders its copy doesn't affect later
 * calls.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public class ArduinoBoard
    {
        /// <summary>
        /// Id, MaxSize and Family have internal setters, so only code in this assembly can set
        /// them; outside code can still set the name, code, upload and avrdude values.
        /// </summary>
        public string Id { get; internal set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int MaxSize { get; internal set; }
        public string Family { get; internal set; }
        public bool AllowCustomUsbName { get; set; } = false;
        /// <summary>
        /// Gamepad support is not stored on its own: it is true exactly when AllowCustomUsbName is,
        /// and in GetBoards that holds only for the two ATMega32U4 boards.
        /// </summary>
        public bool HasGamepadSupport => AllowCustomUsbName;
        public int UploadSpeed { get; set; }
        public string AvrDudeProtocol { get; set; }
        public string AvrDudeProgrammer { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null. Of the presets, only the MEGA 2560 sets
        /// it, to -cwiring.
        /// </summary>
        public string AdditionnalAvrDudeArgs { get; set; } = "";
        /// <summary>
        /// Defaults to an identity function that returns its argument unchanged. The two ATMega32U4
        /// presets replace it with LeonardoUtilities.MicroReset.
        /// </summary>
        public Func<string, string> ComProvider { get; set; } = (res) => res;
    }

    public class BoardProvider
    {
        public static List<ArduinoBoard> GetBoards()
        {
            return new List<ArduinoBoard>
            {
                new ArduinoBoard
                {
                    // The two Nano entries share Code, protocol and MaxSize, and differ only in
                    // Id, Name and UploadSpeed (57600 versus 115200). MaxSize is written as a
                    // product: 30*1024 gives 30720, and the 28*1024 used for the 32U4 boards gives
                    // 28672.
                    Id = "nanoold",
                    Code = "arduino:avr:nano:cpu=atmega328",
                    AvrDudeProtocol = "atmega328p",
                    UploadSpeed  = 57600,
                    Name = "Arduino Nano (ATMega328), old bootloader",
                    MaxSize = 30*1024,
                },
                new ArduinoBoard
                {
                    Id = "nano",
                    Code = "arduino:avr:nano:cpu=atmega328",
                    AvrDudeProtocol = "atmega328p",
                    UploadSpeed  = 115200,
                    Name = "Arduino Nano (ATMega328), new bootloader",
                    MaxSize = 30*1024,
                },
                new ArduinoBoard
                {
                    Id = "uno",
                    Code = "arduino:avr:uno",
                    AvrDudeProtocol = "atmega328p",
                    UploadSpeed = 115200,
                    Name = "Arduino UNO (ATMega328p)",
                    MaxSize = 32256,
                },
                new ArduinoBoard
                {
                    Id = "mega2560",
                    Code = "arduino:avr:mega:cpu=atmega2560",
                    AvrDudeProtocol = "atmega2560",
                    AdditionnalAvrDudeArgs = "-cwiring",
                    UploadSpeed = 115200,
                    Name = "Arduino MEGA 2560 (ATMega2560)",
                    MaxSize = 253952,
                },
                new ArduinoBoard
                {
                    Id = "duemilanove",
                    Code = "arduino:avr:diecimila:cpu=atmega328",
                    AvrDudeProtocol = "atmega328p",
                    UploadSpeed  = 57600,
                    Name = "Arduino Duemilanove (ATMega328)",
                    MaxSize = 30*1024,
                },
                new ArduinoBoard
                {
                    Id = "promicro",
                    Family = "ATMega32U4",
                    AllowCustomUsbName = true,
                    Code = "arduino:avr:micro",
                    Name = "Arduino Pro Micro (ATMega32U4)",
                    AvrDudeProtocol = "atmega32u4",
                    AvrDudeProgrammer = "avr109",
                    UploadSpeed = 57600,
                    ComProvider = LeonardoUtilities.MicroReset,
                    MaxSize = 28*1024,
                },
                new ArduinoBoard
                {
                    Id = "leonardo",
                    Family = "ATMega32U4",
                    AllowCustomUsbName = true,
                    Code = "arduino:avr:leonardo",
                    Name = "Arduino Leonardo (ATMega32U4)",
                    AvrDudeProtocol = "atmega32u4",
                    AvrDudeProgrammer = "avr109",
                    UploadSpeed = 57600,
                    ComProvider = LeonardoUtilities.MicroReset,
                    MaxSize = 28*1024,
                }
            };
        }
    }
}
