// Stands in for Q42.HueApi.Streaming.Models: a streaming group (the lights of an entertainment group, by their
// places), its layers, and the state (colour, brightness) of each light in a layer.
using System.Collections.Generic;
using System.Linq;
using Q42.HueApi.ColorConverters;

namespace Q42.HueApi.Streaming.Models
{
    public class StreamingState
    {
        public RGBColor RGBColor { get; private set; }

        public double Brightness { get; private set; }

        /// <summary>Set when the state changed since the client last sent it.</summary>
        public bool IsDirty { get; set; }

        public void SetRGBColor(RGBColor color)
        {
            IsDirty |= RGBColor != color;
            RGBColor = color;
        }

        public void SetBrightness(double brightness)
        {
            IsDirty |= Brightness != brightness;
            Brightness = brightness;
        }
    }

    public class EntertainmentLight
    {
        public EntertainmentLight(byte id)
        {
            Id = id;
        }

        public byte Id { get; }

        public StreamingState State { get; } = new StreamingState();
    }

    /// <summary>One layer of colours over all the lights of the group; later layers cover earlier ones.</summary>
    public class EntertainmentLayer : List<EntertainmentLight>
    {
        public EntertainmentLayer(bool isBaseLayer, IEnumerable<byte> lightIds)
        {
            IsBaseLayer = isBaseLayer;
            AddRange(lightIds.Select(id => new EntertainmentLight(id)));
        }

        public bool IsBaseLayer { get; }
    }

    public class StreamingGroup
    {
        public StreamingGroup(Dictionary<string, List<double>> locations)
        {
            LightIds = locations.Keys.Select(byte.Parse).ToList();
        }

        public List<byte> LightIds { get; }

        public List<EntertainmentLayer> Layers { get; } = new List<EntertainmentLayer>();

        /// <summary>Fraction (0..1) by which every light is dimmed when sent; 0 leaves the brightness of the states.</summary>
        public double BrightnessFilter { get; set; }

        public EntertainmentLayer GetNewLayer(bool isBaseLayer = false)
        {
            var layer = new EntertainmentLayer(isBaseLayer, LightIds);
            if (isBaseLayer)
            {
                Layers.Insert(0, layer);
            }
            else
            {
                Layers.Add(layer);
            }
            return layer;
        }
    }
}

namespace Q42.HueApi.Streaming.Exceptions
{
    public class HueEntertainmentException : System.Exception
    {
        public HueEntertainmentException(string message) : base(message)
        {
        }
    }
}
