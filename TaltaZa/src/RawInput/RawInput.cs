/*
 * Declares button-event flags and the uint command codes passed to raw input queries for data,
 * headers, device names, device info and preparsed data.
 */
using Microsoft.Win32;
using System;
using TaltaZa.MonitorExtendedInfos.Native;

namespace TaltaZa.RawInput
{
    /// <summary>
    /// Down and up events sit in separate bits, so one value can carry several events; bits 2, 3, 6
    /// and 7 stay unused.
    /// </summary>
    [Flags]
    public enum RawInputcontrollerButtonEvent
    {
        OnScreenTriggerDown = 1,
        OnScreenTriggerUp = 1 << 1,
        OffScreenTriggerDown = 1 << 4,
        OffScreenTriggerUp = 1 << 5,

        ActionDown = 1 << 8,
        ActionUp = 1 << 9
    }

    public enum RawInputUiCommand : uint
    {
        RID_INPUT = 0x10000003,
        RID_HEADER = 0x10000005,
        RIDI_DEVICENAME = 0x20000007,
        RIDI_DEVICEINFO = 0x2000000b,
        RID_PREPARSEDDATA = 0x20000005
    }
}
