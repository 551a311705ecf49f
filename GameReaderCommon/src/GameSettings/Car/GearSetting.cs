/*
 * Holds the upshift RPM for one gear, which defaults to 20000. GearNumber is excluded from JSON,
 * so only the RPM value is saved.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TaltaZa.WPF;
using TaltaZa.Extensions;


namespace GameReaderCommon.GameSettings.Car
{
    public class GearSetting: INotifyPropertyChanged
    {
        public GearSetting()
        {
        }

        [JsonIgnore]
        public string GearNumber { get; set; }

        public double UpshiftRpm { get; set; } = 20000;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
