/*
 * Holds a settable pair of integers, Vid and Pid, both given to the constructor.
 */
namespace LanleLio
{
    public class DeviceVidPid
    {
        public DeviceVidPid(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; set; }
        public int Pid { get; set; }
    }
}
