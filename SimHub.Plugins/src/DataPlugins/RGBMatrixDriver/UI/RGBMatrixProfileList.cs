/*
 * Profile list type for the RGB matrix driver that adds only a public parameterless constructor to
 * ProfileList.
 */
using Newtonsoft.Json.Serialization;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers;
// using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixRandomizers;
using SimHub.Plugins.ProfilesCommon;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI {
    public class RGBMatrixProfileList : ProfileList {
        public RGBMatrixProfileList() {}
    }
}
