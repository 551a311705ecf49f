/*
 * Defines the input actions another process can request and the shared command slot that carries
 * one request.
 */
using SimHub.BitmapDisplay.MMF.V2;
using System;
using System.Runtime.InteropServices;

namespace SimHub.BitmapDisplay.MMF.V2
{
    public enum Action
    {
        Unset = 0,
        RotaryCW = 1,
        RotaryCCW = 2,
        RotaryPress = 3,
        RotaryLongPress = 4,
        BarChanged = 5,
        PreviousPage = 6,
        NextPage = 7,
        SelectPage = 8,
        BarPress = 9,
        BarLongPress = 10,
        Sleep = 11,
        Wake = 12
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ActionCommand
    {
        public bool RequestActive;
        public int RequestId;
        public Action Action;
        public fixed byte ActionCommandExpansion[32];

        /// <summary>
        /// Clears flag, action and ID but leaves ActionCommandExpansion untouched.
        /// </summary>
        public void Reset()
        {
            RequestActive = false;
            Action = Action.Unset;
            RequestId = 0;
        }
    }
}
