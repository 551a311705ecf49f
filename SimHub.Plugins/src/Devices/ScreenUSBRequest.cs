/*
 * Describes which USB screen to look for: a vendor and product ID pair plus flags for parent hub,
 * undetermined hub state, standalone screen, and a revision number. Fixed presets cover the known
 * combinations, and the Branded factories build requests with a revision and isUndetermined set to
 * false. Both constructors reach the base without ignoreForArduino, so every screen request has it
 * false. Presets differ in flags as much as in IDs, so SamePidVid alone cannot tell the variants
 * of one device apart.
 */
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices;

public class ScreenUSBRequest : USBRequest
{
    private const int DalratraIVID = 0xC872;
    private const int DalratraIPID = 0x1004;
    private const int USBD480_IVID = 0x16C0;
    private const int USBD480_IPID = 0x08A6;
    private const int USBD480NX_IVID = 0x16C0;
    private const int USBD480NX_IPID = 0x08A7;
    private const int SyvatiaVID = 0xC873;
    private const int SyvatiaPID = 0x1005;

    /// <summary>
    /// The Dalratra and USBD480 presets differ only in the hub flags; matching on VID/PID alone
    /// cannot tell them apart.
    /// </summary>
    public static readonly ScreenUSBRequest DalratraScreenWithParentHub =
        new ScreenUSBRequest(DalratraIVID, DalratraIPID, true, true);

    /// <summary>
    /// Same IDs as the parent-hub preset with HasParentHub false; both count as determined.
    /// </summary>
    public static readonly ScreenUSBRequest DalratraScreenNoParentHub =
        new ScreenUSBRequest(DalratraIVID, DalratraIPID, false, true);

    /// <summary>
    /// Omitting isUndetermined takes its default of true, so this preset equals
    /// DalratraScreenHubUndetermined in every field.
    /// </summary>
    public static readonly ScreenUSBRequest DalratraScreenHubUnclassified =
        new ScreenUSBRequest(DalratraIVID, DalratraIPID, false);

    public static readonly ScreenUSBRequest DalratraScreenHubUndetermined =
        new ScreenUSBRequest(DalratraIVID, DalratraIPID, false, isUndetermined: true);

    /// <summary>
    /// Standalone presets are the only fixed ones with IsStandaloneScreen true, and they set
    /// IsUndetermined false.
    /// </summary>
    public static readonly ScreenUSBRequest DalratraScreenStandalone = new ScreenUSBRequest(DalratraIVID, DalratraIPID, false, isUndetermined: false,
        isStandaloneScreen: true);

    public static readonly ScreenUSBRequest USBD480ScreenStandalone = new ScreenUSBRequest(USBD480_IVID, USBD480_IPID, false, isUndetermined: false,
        isStandaloneScreen: true);

    public static readonly ScreenUSBRequest USBD480ScreenWithParentHub =
        new ScreenUSBRequest(USBD480_IVID, USBD480_IPID, true, true);

    public static readonly ScreenUSBRequest USBD480ScreenNoParentHub =
        new ScreenUSBRequest(USBD480_IVID, USBD480_IPID, false, true);
    
    public static readonly ScreenUSBRequest USBD480NXScreenStandalone = new ScreenUSBRequest(USBD480NX_IVID, USBD480NX_IPID, false, isUndetermined: false,
        isStandaloneScreen: true);

    public static readonly ScreenUSBRequest USBD480NXScreenUndetermined =
        new ScreenUSBRequest(USBD480NX_IVID, USBD480NX_IPID, false, isUndetermined: true);

    public static readonly ScreenUSBRequest USBD480NXScreenWithParentHub =
        new ScreenUSBRequest(USBD480NX_IVID, USBD480NX_IPID, true, true);

    public static readonly ScreenUSBRequest USBD480NXScreenNoParentHub =
        new ScreenUSBRequest(USBD480NX_IVID, USBD480NX_IPID, false, true);

    /// <summary>
    /// Zero IDs make IsValid false, marking the absence of a screen.
    /// </summary>
    public static readonly ScreenUSBRequest NoScreen = new ScreenUSBRequest(0, 0, false);

    /// <summary>
    /// Unlike the fixed presets, branded requests carry a revision ID; for example
    /// BrandedDalratra(2, true, false) gives the Dalratra IDs, HasParentHub true, IsUndetermined
    /// false and RevisionId 2.
    /// </summary>
    public static ScreenUSBRequest BrandedDalratra(int revisionId, bool hasParentHub, bool isStandaloneScreen)
    {
        return new ScreenUSBRequest(DalratraIVID, DalratraIPID, hasParentHub, false, isStandaloneScreen, revisionId);
    }
    
    public static ScreenUSBRequest BrandedUSBD480NX(int revisionId, bool hasParentHub, bool isStandaloneScreen)
    {
        return new ScreenUSBRequest(USBD480NX_IVID, USBD480NX_IPID, hasParentHub, false, isStandaloneScreen, revisionId);
    }

    public static ScreenUSBRequest BrandedSyvatia(int revisionId, bool hasParentHub, bool isStandaloneScreen)
    {
        return new ScreenUSBRequest(SyvatiaVID, SyvatiaPID, hasParentHub, false, isStandaloneScreen, revisionId);
    }

    /// <summary>
    /// isUndetermined defaults to true, so a preset built with only the hub flag counts as
    /// undetermined.
    /// </summary>
    private ScreenUSBRequest(int iVID, int iPID, bool hasParentHub, bool isUndetermined = true,
        bool isStandaloneScreen = false, int revisionId = 0) : base(iVID, iPID)
    {
        HasParentHub = hasParentHub;
        IsUndetermined = isUndetermined;
        IsStandaloneScreen = isStandaloneScreen;
        RevisionId = revisionId;
    }

    /// <summary>
    /// Used when reading JSON; the private setters marked JsonProperty let the three flags be
    /// restored from it.
    /// </summary>
    [JsonConstructor]
    private ScreenUSBRequest()
    {
    }

    [JsonProperty]
    public bool HasParentHub { get; private set; }

    [JsonProperty]
    public bool IsUndetermined { get; private set; }

    [JsonProperty]
    public bool IsStandaloneScreen { get; private set; }

    public int RevisionId { get; }
}
