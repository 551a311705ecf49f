using System;

namespace LanleLio.DRAROVIO
{
    /// <summary>
    /// Callback for enumeration of device properties (knobs, keys, etc)
    /// </summary>
    /// <param name="descriptorID"></param>
    /// <param name="descriptor"></param>
    /// <param name="userData"></param>
    public delegate void DrarovioDescriptorCallback(uint descriptorID, ref DrarovioDescriptor descriptor, IntPtr userData);
}
