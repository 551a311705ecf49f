/*
 * Pairs a USB product ID with a vendor ID; the constructor takes the product ID first.
 */
namespace SimHub.Plugins.Devices
{
    public class USBDescriptor
    {
        public USBDescriptor(int pid, int vid)
        {
            Pid = pid;
            Vid = vid;
        }

        public int Pid { get; set; }
        public int Vid { get; set; }
    }
}
