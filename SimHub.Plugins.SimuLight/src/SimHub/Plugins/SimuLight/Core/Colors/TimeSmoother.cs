/*
 * Averages each incoming color with the most recent earlier ones, keeping the samples in a queue
 * and running per-channel sums so the average needs no re-summing.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Newtonsoft.Json;

namespace Simhub.Plugins.SimuLight.Core.Colors
{
    public class TimeSmoother
    {
        [JsonIgnore]
        public Queue<Color> ColorsQueue { get; } = new Queue<Color>();
        
        private int R = 0;
        private int G = 0;
        private int B = 0;
        private int count = 0;

        public Color GetColor(Color color, int smoothing)
        {
            ColorsQueue.Enqueue(color);
            R += color.R;
            G += color.G;
            B += color.B;
            count++;

            // Trims the oldest samples until at most smoothing remain. Because this is a loop,
            // lowering smoothing drops several at once. With smoothing 2 and reds 10, 20, 30, the
            // third call keeps 50 over count 2, which gives 25, and the byte cast truncates
            // fractions.
            while (ColorsQueue.Count > smoothing)
            {
                var cc = ColorsQueue.Dequeue();
                R -= cc.R;
                G -= cc.G;
                B -= cc.B;
                count--;
            }

            return Color.FromRgb((byte)((double)R / count), (byte)((double)G / count), (byte)((double)B / count));
        }
    }
}
