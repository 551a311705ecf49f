/*
 * Builds an HID AlnoNor driver that names a separate controller pid. Its mapper repeats a
 * four-wide button group eight times and an eleven-encoder group five times, giving 32 button
 * slots and 55 encoders.
 */
using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    //these wheels leds are mapped directly to simhub
    public class GridByAlnonorMPXHID : LedsGenericManagerWithSerialNumber<AlnoNorUniversalHID>
    {
        public GridByAlnonorMPXHID() : base(1240, 0xE548) //58696
        {

        }
        public override AlnoNorUniversalHID GetDriver()
        {
            return AlnoNorUniversalHID.GetDevice(pid: 0xE548, controllerPid: 0xE549, physicalMapper: new PhysicalMapper(
                 new RepeatGroup(new ButtonGroupMap(0, 4), 8),
                 new RepeatGroup(new EncoderGroupMap(index: 0, encoderCountPerGroup: 11), 5)// 5 encoders groups with 11 encoders each
             ));
        }
    }
}
