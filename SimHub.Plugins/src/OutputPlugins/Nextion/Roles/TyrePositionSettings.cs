// Written for the Nextion plugin: the settings of the tyre wear role.
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public class TyrePositionSettings
    {
        public Tyres TyrePosition { get; set; } = Tyres.FrontLeft;

        /// <summary>
        /// Appends "%" to the value.
        /// </summary>
        public bool AppendUnit { get; set; } = true;

        /// <summary>
        /// Decimals shown.
        /// </summary>
        public int Precision { get; set; }
    }
}
