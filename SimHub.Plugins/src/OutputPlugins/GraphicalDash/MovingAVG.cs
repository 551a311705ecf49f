/*
 * Keeps a running sum over a ring of 20 slots, replacing the oldest value each call so that each
 * average costs constant time.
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

            // Always divides by 20, so before 20 ticks the empty slots count as zero: a first tick
            // of 10 returns 0.5.
            return (double)ticksum / ticklist.Length;
        }

        double[] ticklist = new double[20];
        int tickindex;
        double ticksum;
    }
}
