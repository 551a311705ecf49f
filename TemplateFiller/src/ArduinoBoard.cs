/*
 * Describes one target board: its display name, code and upload speed, its AvrDude protocol,
 * programmer and extra argument strings, plus a preview control, id, family and size limit.
 */
using System;

namespace TemplateFiller
{
    public class ArduinoBoard
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int UploadSpeed { get; set; }
        
        public string AvrDudeProtocol { get; set; }
        public string AvrDudeProgrammer { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string AdditionnalAvrDudeArgs { get; set; } = "";

        public bool AllowCustomUsbName { get; set; }

        /// <summary>
        /// Gamepad support is reported exactly when a custom USB name is allowed, so the two can
        /// never differ.
        /// </summary>
        public bool HasGamepadSupport => AllowCustomUsbName;

        public PinoutControls.IBoard PreviewControl { get; internal set; }
        public string Id { get; internal set; }
        /// <summary>
        /// Defaults to the identity function, so the given string comes back unchanged unless a
        /// board supplies its own mapping.
        /// </summary>
        public Func<string, string> ComProvider { get; set; } = (a) => a;
        public int MaxSize { get; internal set; }
        public string Family { get; internal set; }
    }
}
