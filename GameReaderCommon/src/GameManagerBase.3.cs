/*
 * Specialises the three-parameter manager base for games whose raw data is already in parsed form,
 * so serialising and deserialising simply return the given value.
 */
using System;

namespace GameReaderCommon
{
    /// <summary>
    /// 原始数据与解析后的数据类型相同
    /// </summary>
    /// <typeparam name="rawDataType">原始数据类型</typeparam>
    /// <typeparam name="readerType">读取类</typeparam>
    public abstract class GameManagerBase<rawDataType, readerType> : GameManagerBase<rawDataType, readerType, rawDataType> where rawDataType : new() where readerType : IDisposable
    {
        public GameManagerBase()
        {
        }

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
