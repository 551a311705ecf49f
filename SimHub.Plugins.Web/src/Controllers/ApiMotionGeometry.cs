/*
 * Presents one motion geometry item to the web API and lists its input axes as ApiMotionAxis
 * entries, each of which reads its limits from this same item.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionGeometry
    {
        public ApiMotionGeometry(IMotionGeometryItem IMotionGeometryItem)
        {
            this.IMotionGeometryItem = IMotionGeometryItem;
        }

        private IMotionGeometryItem IMotionGeometryItem;

        public string TypeName => IMotionGeometryItem.TypeName;

        public string DisplayName => IMotionGeometryItem.Name;

        public string Resume => IMotionGeometryItem.SettingsResume;

        /// <summary>
        /// Lazy: each enumeration calls GetInputMotionAxis again, with both flags false, and builds
        /// new axis wrappers.
        /// </summary>
        public IEnumerable<ApiMotionAxis> Capabilities => IMotionGeometryItem.GetInputMotionAxis(false, false).Select(i => new ApiMotionAxis(i, IMotionGeometryItem));
    }
}
