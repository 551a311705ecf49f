/*
 * Holds the plugin's settings as an observable, initially empty list of expressions that Json.NET
 * leaves out when serializing, with change notification added by PropertyChanged.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using PropertyChanged;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    [AddINotifyPropertyChangedInterface]
    public class DataCorePluginSettings
    {
        #region Constructor / Destructor

        public DataCorePluginSettings()
        {
            this.Expressions = new ObservableCollection<Expression>();
        }

        [JsonIgnore]
        public ObservableCollection<Expression> Expressions { get; set; }

        #endregion
    }
}
