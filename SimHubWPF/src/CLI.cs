/*
 * Declares an empty internal class with no members in the SimHubWPF namespace.
 */
using System.Security.Cryptography.X509Certificates;

namespace SimHubWPF
{
    internal class CLI
    {
    }
}
