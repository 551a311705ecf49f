namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    /// <summary>
    /// The server to poll and its API key, saved in OctoPrintPluginSettings.json; Connected tells
    /// whether the last poll succeeded.
    /// </summary>
    public class AccountSettings : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Address { get; set; }

        public string ApiKey { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool Connected { get; set; }
    }
}
