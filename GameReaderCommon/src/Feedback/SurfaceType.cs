// Written for the game readers: the surface kinds that the rFactor-based readers compare
// their wheels' surface codes with (2 grass, 4 gravel/sand, 5 kerb).
namespace GameReaderCommon.Feedback
{
    public enum SurfaceType
    {
        grass = 2,
        sand = 4,
        kerb = 5,
    }
}
