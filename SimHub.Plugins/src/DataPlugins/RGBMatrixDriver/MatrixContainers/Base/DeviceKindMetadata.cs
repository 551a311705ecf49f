/*
 * Maps each device kind to an animation folder and a grid size, and builds .ledanimation file
 * paths from that folder. Both path helpers go through Get, so a kind with no entry falls back to
 * the 8x8 settings.
 */
namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Base
{
    public static class DeviceKindMetadata
    {
        /// <summary>
        /// The table is keyed by kind. The first number is rows and the second is columns, so
        /// Matrix5x4 is 4 rows by 5 columns.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<DeviceKind, DeviceMetadata> _metadata =
            new System.Collections.Generic.Dictionary<DeviceKind, DeviceMetadata>
        {
            [DeviceKind.Matrix8x8] = new DeviceMetadata("MatrixAnimations\\8x8", 8, 8),
            [DeviceKind.Matrix8x8] = new DeviceMetadata("MatrixAnimations\\8x8", 8, 8),
            [DeviceKind.Matrix4x4] = new DeviceMetadata("MatrixAnimations\\4x4", 4, 4),
            [DeviceKind.Matrix5x4] = new DeviceMetadata("MatrixAnimations\\5x4", 4, 5),
            [DeviceKind.Matrix5x7] = new DeviceMetadata("MatrixAnimations\\5x7", 7, 5),
            [DeviceKind.PSP] = new DeviceMetadata("MatrixAnimations\\ProSwitchPanel", 5, 4)
        };

        public static DeviceMetadata Get(DeviceKind kind)
        {
            return _metadata.TryGetValue(kind, out var metadata) ? metadata : _metadata[DeviceKind.Matrix8x8];
        }

        public static string GetCustomOverridePath(DeviceKind kind, string filename)
        {
            var metadata = Get(kind);

            // For Matrix4x4 and "idle" this gives
            // MatrixAnimations\4x4\UserOverrides\idle.ledanimation, a relative path with backslash
            // separators.
            return $"{metadata.Folder}\\UserOverrides\\{filename}.ledanimation";
        }

        public static string GetDefaultPath(DeviceKind kind, string filename)
        {
            var metadata = Get(kind);
            // Uses the same folder without the UserOverrides level, for example
            // MatrixAnimations\4x4\idle.ledanimation.
            return $"{metadata.Folder}\\{filename}.ledanimation";
        } 
    }

    public class DeviceMetadata
    {
        public string Folder { get; }
        public int Rows { get; }
        public int Columns { get; }

        public DeviceMetadata(string folder, int rows, int columns)
        {
            Folder = folder;
            Rows = rows;
            Columns = columns;
        }
    }
}
