/*
 * Supplies the McLaren Artura SPORTSC variant of the wheel device. It gives the abstract base the
 * three things it needs: a color editor, 14 default LED colors and an LED manager. The base class
 * reads these overrides to size profiles, restore defaults and drive the hardware.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public class RenvenexMcLarenArturaSPORTSCDevice : RenvenexRacingWheelDevice
    {
        internal override IDefaultColorsEditor GetColorEditor()
        {
            // The editor's DataContext is the device's Settings object, so bindings in the editor
            // act on that same object.
            return new RenvenexMcLarenArturaSPORTSCColorEditor()
            {
                DataContext = this.Settings,
            };
        }

        /// <summary>
        /// Entries 7 to 13 repeat entries 0 to 6. The array length, 14, sets how many colors every
        /// profile holds in the base class loops.
        /// </summary>
        public override Color[] DefaultColors { get; } = new[]
        {
            LedModules.Color(0xff, 0xff,0x00),//0
            LedModules.Color(0xff, 0x00,0x00),
            LedModules.Color(0x00, 0x00,0xff),
            LedModules.Color(0x00, 0xff,0x00),
            LedModules.Color(0xff, 0x64, 0x00),
            LedModules.Color(0x00, 0xff, 0xff),
            LedModules.Color(0xff, 0x00, 0xff),
            LedModules.Color(0xff, 0xff,0x00),
            LedModules.Color(0xff, 0x00,0x00),
            LedModules.Color(0x00, 0x00,0xff),
            LedModules.Color(0x00, 0xff,0x00),
            LedModules.Color(0xff, 0x64, 0x00),
            LedModules.Color(0x00, 0xff, 0xff),
            LedModules.Color(0xff, 0x00, 0xff),
        };

        /// <summary>
        /// As a field initializer, this runs before the base constructor, which already subscribes
        /// to the manager's OnConnect event.
        /// </summary>
        protected override LedsGenericManager<LanleLio.OEMProtocolDriver> LedManager { get; } = new RenvenexMcLarenArturaSPORTSCManager();
    }
}
