/*
 * Filter flags: a read-only active state and a settable FilterAdded marker.
 */
namespace SimHub.Plugins.Motion.Contracts;

public interface IActivableFilter
{
    bool IsFilterActive { get; }

    bool FilterAdded { get; set; }
}
