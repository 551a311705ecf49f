
/*
 * Names the two transport protocols, TCP (0) and UDP (1).
 */
namespace TaltaZa.NetworkInfos;

public enum Protocol
{
    TCP,
    UDP
}
