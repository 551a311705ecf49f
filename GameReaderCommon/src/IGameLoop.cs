/*
 * Timer-like loop contract raising Elapsed with System.Timers arguments, toggled through Enabled.
 */
using Newtonsoft.Json;

namespace GameReaderCommon
{
    public interface IGameLoop
    {
        event System.EventHandler<System.Timers.ElapsedEventArgs> Elapsed;
        bool Enabled { get; set; }
        int Interval { get; }
        
        /// <summary>
        /// Reports the last frame's duration.
        /// </summary>
        double GetLastFrameDuration();
    }
}
