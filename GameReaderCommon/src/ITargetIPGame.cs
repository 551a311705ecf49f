/*
 * Game manager that also carries a settable target IP address.
 */
using System.Net;

namespace GameReaderCommon
{
    public interface ITargetIPGame : IGameManager
    {
        IPAddress TargetIP { get; set; }
    }
}
