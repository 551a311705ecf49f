// Stand-in for CrewChiefV4's CrewChiefV4.GameStateData (outside assembly, no package). LorvoTro
// imports it with `using static` and takes no member from it.
namespace CrewChiefV4
{
    public class GameStateData
    {
    }
}
