namespace LanleLio.HIDWrapper
{
    /// <summary>
    /// A device a driver offers to stand in for its hardware while mock devices are enabled.
    /// </summary>
    public class HidMock
    {
        public HidMock(string devicePath, string serialNumber)
        {
        }
    }
}
