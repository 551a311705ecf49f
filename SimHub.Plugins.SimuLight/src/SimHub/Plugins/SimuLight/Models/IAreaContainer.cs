using System.Collections.Generic;
using System.Drawing;

namespace SimHub.Plugins.SimuLight.Models
{
    /// <summary>
    /// Holds capture areas
    /// </summary>
    public interface IAreaContainer
    {
        /// <summary>
        /// Sets the final size of the captured surface
        /// </summary>
        void SetFinalSize(Size s);

        /// <summary>
        /// Gets the contained capture areas
        /// </summary>
        IEnumerable<CaptureArea> GetAreas();

        /// <summary>
        /// Gets the object used to lock access to the areas
        /// </summary>
        object GetLockObject();
    }
}
