/*
 * Matches System.IO.Ports.Parity member for member, so a cast converts between the two enums.
 */
using System.IO.Ports;

namespace SimHub.Plugins.Motion.Outputs.SerialCommon
{
    public enum SerialParity
    {
        None = Parity.None,
        Odd = Parity.Odd,
        Even = Parity.Even,
        Mark = Parity.Mark,
        Space = Parity.Space,
    }
}
