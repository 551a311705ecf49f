/*
 * Holds one button's colour and brightness, keyed by native LED index, queued by WriteData before
 * it is sent.
 */
using System.Drawing;
using System.Runtime.InteropServices;
namespace ProSwitchPanelSDK
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Unicode)]
    internal class BufferedColorData
    {
        public int nativeIndex { get; internal set; }

        public Color Color { get; internal set; }

        public uint Brightness { get; internal set; }
    }
}
