// Stand-in for CrewChiefV4's CrewChiefV4.CodeMasters.CodeMastersStructs (outside assembly, no package).
// LorvoTro imports it with `using static` and takes no member from it: its Codemasters packet is
// LorvoTro.TelemetryPacket.
namespace CrewChiefV4.CodeMasters
{
    public class CodeMastersStructs
    {
    }
}
