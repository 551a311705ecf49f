namespace SimHub.Plugins.Motion.Effects.Implementations
{
    /// <summary>
    /// Index of a wheel in the per-wheel arrays of the game data (WheelsOnKerbs...): front left,
    /// front right, rear left, rear right.
    /// </summary>
    internal enum CarCorner
    {
        LeftFront = 0,
        RightFront = 1,
        LeftRear = 2,
        RightRear = 3
    }
}
