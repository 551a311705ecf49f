namespace SimHub.Plugins.DataPlugins.UDPRelay
{
    /// <summary>
    /// One address and port the relay forwards every datagram to; an empty address means this machine.
    /// </summary>
    public class UDPRelayTarget
    {
        public string TargetAdress { get; set; }

        public int TargetPort { get; set; }
    }
}
