using System.Collections.Generic;
using System.Net;

namespace GameReaderCommon
{
    /// <summary>
    /// Implemented by readers that can relay received packets to other endpoints.
    /// </summary>
    public interface IUDPForward
    {
        List<IPEndPoint> UDPForwardTargets { get; set; }
    }
}
