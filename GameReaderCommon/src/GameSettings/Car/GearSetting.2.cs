/*
 * Holds one gear's upshift rpm, defaulting to 20000. The GearNumber label is not serialized and
 * CarSettings reassigns it.
 */
using Newtonsoft.Json;
using PropertyChanged;
using System.ComponentModel;

#pragma warning disable 1591

namespace GameReaderCommon.GameSettings.Car
{
    [ImplementPropertyChanged]
    public class GearSetting : INotifyPropertyChanged
    {
        [JsonIgnore]
        public string GearNumber { get; set; }
        public double UpshiftRpm { get; set; } = 20000;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
