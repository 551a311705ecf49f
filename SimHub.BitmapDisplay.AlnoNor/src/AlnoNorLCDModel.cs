/*
 * Describes one display model by id, name and pixel size, and is serialized to JSON for
 * ConnectionResult.ExtraInfos. The [JsonProperty] marks let Newtonsoft.Json write the private
 * setters, and the empty constructor lets it create instances.
 */
using Newtonsoft.Json;

namespace SimHub.BitmapDisplay.AlnoNor
{
    public class AlnoNorLCDModel
    {
        public AlnoNorLCDModel ()
        {

        }
        public AlnoNorLCDModel(uint screenModelId, string modelName, int width, int height, bool landscape = false)
        {
            this.ScreenModelId = screenModelId;
            this.ModelName = modelName;
            this.Width = width;
            this.Height = height;
            this.Landscape = landscape;
        }

        [JsonProperty]
        public uint ScreenModelId { get; private set; }
        [JsonProperty]
        public int? Screen { get; private set; }
        [JsonProperty]
        public string ModelName { get; private set; }
        [JsonProperty]
        public int Width { get; private set; }
        [JsonProperty]
        public int Height { get; private set; }
        [JsonProperty]
        public bool Landscape { get; private set; }
    }
}
