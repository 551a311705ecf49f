/*
 * Passes a positive value through until it has stayed positive for more than five seconds, then
 * reports 0 until the value drops.
 */
using System;

namespace GameReaderCommon
{
    public class TimeLimiter //时间过滤器，用于限制某个数据显示的最大时间（避免持续显示某个融化值）
    {
        int duration = 5;//最多过滤时间，单位为秒
        int lastValue;
        DateTime lastStart;
        public int Filter(int currentValue)
        {
            // The window starts when the value turns positive from zero or below. A value positive
            // since time 0 returns 0 from about 5 s on.
            if (lastValue <= 0 && currentValue > 0)
            {
                lastStart = DateTime.Now;
            }
            lastValue = currentValue;

            if (currentValue > 0)
            {
               if(((DateTime.Now - lastStart).TotalSeconds > duration))
                {
                    return 0;
                }
            }
            return currentValue;
        }
        /// <summary>
        /// The next positive value starts a new window.
        /// </summary>
        public void reset()
        {
            lastValue = 0;
        }
    }
}
