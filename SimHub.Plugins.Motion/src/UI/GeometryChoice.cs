/*
 * Wraps either a motion geometry or a placeholder with no geometry as a selectable entry holding a
 * display name, comment and preview icon.
 */
using SimHub.Plugins.Motion.Geometry;

namespace SimHub.Plugins.Motion.UI
{
    public class GeometryChoice
    {
        /// <summary>
        /// Copies the geometry's text and icon once, at construction.
        /// </summary>
        public GeometryChoice(IMotionGeometry geometry)
        {
            Geometry = geometry;
            GeometryComment = geometry.GeometryComment;
            Name = geometry.Name;
            PreviewIcon = geometry.PreviewIcon;
        }

        /// <summary>
        /// Placeholder entries leave Geometry null and set IsPlaceholder.
        /// </summary>
        public GeometryChoice(string name, string geometryComment, string previewIcon)
        {
            Name = name;
            GeometryComment = geometryComment;
            PreviewIcon = previewIcon;
            IsPlaceholder = true;
        }

        public bool IsPlaceholder { get; }

        public virtual string Name { get; }

        public virtual string GeometryComment { get; }

        public string PreviewIcon { get; }

        public IMotionGeometry Geometry { get; }
    }
}
