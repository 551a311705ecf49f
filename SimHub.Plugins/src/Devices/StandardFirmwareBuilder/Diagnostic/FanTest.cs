/*
 * Bindable state for one fan slider, labelled "Fan " plus its zero-based index, for example "Fan
 * 0". FansTester divides Value by 100 before sending it.
 */
using PropertyChanged;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder.Diagnostic
{
    [AddINotifyPropertyChangedInterface]
    public class FanTest
    {
        private int Idx;
        public string Tiltle => "Fan " + Idx;

        private double _Value;
        public double Value
        {
            get => _Value;
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
            }
        }

        public FanTest(int idx)
        {
            Idx = idx;
        }
    }
}
