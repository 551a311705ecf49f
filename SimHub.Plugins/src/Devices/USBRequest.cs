/*
 * Identifies a USB device by vendor and product ID; both are serialized through private setters
 * and compared by SamePidVid, while IgnoreForArduino is fixed at construction.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices;

public class USBRequest
{
    [JsonConstructor]
    protected USBRequest()
    {
    }

    public bool SamePidVid(USBRequest detection)
    {
        return detection.iPID == iPID && detection.iVID == iVID;
    }

    public USBRequest(int vid, int pid, bool ignoreForArduino = false)
    {
        this.iVID = vid;
        this.iPID = pid;
        IgnoreForArduino = ignoreForArduino;
    }

    /// <summary>
    /// Both IDs must be positive, so a zero or negative value marks the request invalid.
    /// </summary>
    public bool IsValid => iPID > 0 && iVID > 0;

    [JsonProperty]
    public int iVID { get; private set; }

    [JsonProperty]
    public int iPID { get; private set; }

    public bool IgnoreForArduino { get; }

    /// <summary>
    /// Formats each ID as four-digit uppercase hex: vendor 0x1A and product 0x2B give " 0x001A,
    /// 0x002B", with a leading space.
    /// </summary>
    [JsonIgnore]
    public string AsString => " 0x" + iVID.ToString("X").PadLeft(4, '0') + ", 0x" + iPID.ToString("X")
                                                                                   .PadLeft(4, '0');
}
