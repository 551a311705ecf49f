// Written for the game readers (issue 8): the surface kinds that the rFactor-based readers compare
// their wheels' surface codes with (0 dry, 1 wet, 2 grass, 3 dirt, 4 gravel/sand, 5 kerb).
namespace GameReaderCommon.Feedback
{
    public enum SurfaceType
    {
        dry = 0,
        wet = 1,
        grass = 2,
        dirt = 3,
        sand = 4,
        kerb = 5,
    }
}
