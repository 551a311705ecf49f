/*
 * Reverse-direction switch with display labels for both directions.
 */
namespace SimHub.Plugins.Motion.Effects.Base.Settings;

public interface IReversibleDirectionEffect
{
    bool ReverseDirection { get; set; }

    string NormalDirectionLabel { get; }

    string ReverseDirectionLabel { get; }
}
