using System;

namespace SimHub.Plugins.MapRenderer
{
    /// <summary>
    /// A recorded track map that can be sent as bytes; InstanceId tells one recording from another.
    /// </summary>
    public interface IMapLayoutRecord
    {
        Guid InstanceId { get; }

        byte[] GetBytes();
    }
}
