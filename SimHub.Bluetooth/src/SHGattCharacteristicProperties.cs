/*
 * Bit flags for what a characteristic supports; DeviceLister casts platform property values into
 * them directly, so each value must match its platform counterpart.
 */
using System;

namespace SimHub.Bluetooth
{
	[Flags]
	public enum SHGattCharacteristicProperties : uint
    {


        None = 0,
        Broadcast = 1,
        Read = 2,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16,
        Indicate = 32,
        AuthenticatedSignedWrites = 64,
        ExtendedProperties = 128,

        ReliableWrites = 256,

        WritableAuxiliaries = 512,


    }
}
