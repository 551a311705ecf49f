/*
 * A settings contract exposing a single read/write AllowIdling flag.
 */
namespace Simhub.Plugins.Motion.Models
{
    public interface IAllowIdlingSettings
    {
        bool AllowIdling { get; set; }
    }
}
