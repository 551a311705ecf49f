/*
 * Carries what a probed screen reported: matched model, raw model id as hex text, and firmware
 * version.
 */
namespace SimHub.BitmapDisplay.AlnoNor
{
    public class AlnoNorInstanceInfo
    {
        public AlnoNorLCDModel Model { get; set; }
        public string Screen { get; internal set; }
        public string FirmwareVersion { get; internal set; }
    }
}
