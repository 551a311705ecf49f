using System.Drawing;

namespace SimHub.Plugins.SimuLight.Models
{
    /// <summary>
    /// Implemented by devices that show a fixed colour when the game is not running.
    /// </summary>
    public interface IExitColor
    {
        /// <summary>
        /// Color used when game is not running
        /// </summary>
        Color ExitColor { get; set; }
    }
}
