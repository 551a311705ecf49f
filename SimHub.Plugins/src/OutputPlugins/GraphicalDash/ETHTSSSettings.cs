/*
 * Bitmap display settings that report no touch support, no driver requirement and no binding to a
 * specific id, and create a RemoteETHTSSManager tied to this settings object.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay.TSS;

// ReSharper disable once CheckNamespace
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class ETHTSSSettings : BitmapDisplaySettings<TSSSettings>
    {
        public ETHTSSSettings(int deviceIndex) : base(null)
        {
        }

        /// <summary>
        /// These fixed flags are excluded from JSON, so saved settings neither store nor override
        /// them.
        /// </summary>
        [JsonIgnore] 
        public override bool SupportsTouch => false;
        
        [JsonIgnore]
        public override bool RequireDriver => false;

        [JsonIgnore] 
        public override bool CanAttachToASpecificId => false;

        /// <summary>
        /// Each call builds a new manager that receives this settings instance.
        /// </summary>
        public override BitmapDisplayBase CreateManagerInstance()
        {
            return new RemoteETHTSSManager(this);
        }

    }
}
