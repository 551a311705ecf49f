/*
 * Passes rawDataType as the third type argument too, so the DeSerialize and Serialize hooks take
 * and return that type and return the value unchanged.
 */
using System;
using TaltaZa;


namespace GameReaderCommon
{
    public abstract class GameManagerBase<rawDataType, readerType> : GameManagerBase<rawDataType, readerType, rawDataType>
        where readerType : IDisposable
        where rawDataType : new()
    {


        protected override rawDataType DeSerialize(ref rawDataType value)
        {
            return value;
        }

        protected override rawDataType Serialize(ref rawDataType value)
        {
            return value;
        }
    }
}
