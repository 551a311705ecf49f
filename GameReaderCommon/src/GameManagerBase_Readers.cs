// Written for the game readers: the readers pass times in seconds as doubles too.
using System;

namespace GameReaderCommon
{
    public abstract partial class GameManagerBase<rawDataType, readerType, serializationType>
    {
        /// <summary>
        /// As the float form: a result below Minimum is raised to it.
        /// </summary>
        protected TimeSpan TimeSpanFromSeconds(double seconds, TimeSpan? Minimum = null)
        {
            return TimeSpanFromSeconds((float)seconds, Minimum);
        }
    }
}
