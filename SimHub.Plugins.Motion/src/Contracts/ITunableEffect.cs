namespace SimHub.Plugins.Motion.Contracts;

/// <summary>
/// Marks the effects whose range and filters the user tunes from their settings screen.
/// </summary>
public interface ITunableEffect
{
}
