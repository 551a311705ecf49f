using System;

namespace ACToolsUtilities
{
    /// <summary>
    /// Saved settings of one game controller, matched by its DirectInput instance GUID: the unique
    /// name its inputs are reported under and whether it is read.
    /// </summary>
    public class JoystickSettings
    {
        public Guid InstanceId { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; } = true;

        public bool IsXinput { get; set; }

        public DateTime? LastConnectedAt { get; set; }
    }
}
