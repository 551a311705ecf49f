/*
 * Pairs each Rotation value with a display label, in a fixed order, in one shared list built when
 * the class is first used.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.Settings {
    public static class RotationHelper {

        /// <summary>
        /// AsReadOnly wraps the list, so callers can read the pairs but can't add, remove or
        /// replace entries.
        /// </summary>
        [JsonIgnore]
        public static IReadOnlyList<KeyValuePair<Rotation, string>> Rotations { get; } = new List<KeyValuePair<Rotation, string>> {
            new KeyValuePair<Rotation, string>( Rotation.Normal, "Portrait" ),
            new KeyValuePair<Rotation, string>( Rotation.Landscape, "Landscape (90°)" ),
            new KeyValuePair<Rotation, string>( Rotation.UpsideDown, "Portrait (180°)" ),
            new KeyValuePair<Rotation, string>( Rotation.ReverseLandscape, "Landscape (270°)" )
        }.AsReadOnly();
    }
}
