/*
 * Holds capture areas, takes a final size, and exposes a lock object.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Simhub.Plugins.SimuLight.Models
{
    public interface IAreaContainer
    {
        void SetFinalSize(Size s);
        IEnumerable<CaptureArea> GetAreas();
        object GetLockObject();
    }
}
