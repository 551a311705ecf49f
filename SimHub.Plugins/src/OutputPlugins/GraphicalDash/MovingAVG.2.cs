/*
 * Keeps a moving average of the last 20 values in a circular buffer, updating the running sum by
 * subtracting the slot being overwritten and adding the new value.
 */
namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    class MovingAVG
    {
        public double CalcAverageTick(double newtick)
        {
            ticksum -= ticklist[tickindex];  
            ticksum += newtick;              
            ticklist[tickindex] = newtick;  
            if (++tickindex == ticklist.Length) 
            {
                tickindex = 0;
            }
            // The divisor is always 20, even before the buffer fills: the empty slots count as
            // zeros, so a first tick of 10 returns 0.5.
            return (ticksum / ticklist.Length);
        }

        private double[] ticklist = new double[20];
        private int tickindex = 0;
        private double ticksum = 0;
    }
}
