/*
 * Defines the V2 command slot kept in the shared block; Reset clears the request flag, action and
 * id so a handled command is not raised again.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SimHub.BitmapDisplay.MMF.V2
{
    public unsafe struct ActionCommand
    {
        public bool RequestActive;   
        public Int32 RequestId;      
        public Action Action;
        public ActionCommandExpansionElement ActionCommandExpansion;

        public void Reset()
        {
            RequestActive = false;
            Action = Action.Unset;
            RequestId = 0;
        }


        [StructLayout(LayoutKind.Sequential, Size = 32)]
        [UnsafeValueType]
        public struct ActionCommandExpansionElement
        {
            public byte FixedElementField;
        }



    }
}
