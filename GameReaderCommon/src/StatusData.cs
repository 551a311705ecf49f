/*
 * Pairs a game-specific raw value T with the shared StatusDataBase fields. Raw is left out of JSON
 * and is returned untyped by GetRawDataObject.
 */
using Newtonsoft.Json;
using System;

namespace GameReaderCommon
{
    [Serializable]
    public class StatusData<T> : StatusDataBase
    {
        [JsonIgnore]
        public T Raw;

        public StatusData(GameUnitSettings CurrentGameUnitSettings) : base(false, CurrentGameUnitSettings) { }
        public StatusData(bool InitializeArrays, GameUnitSettings CurrentGameUnitSettings) : base(InitializeArrays, CurrentGameUnitSettings) { }

        public override object GetRawDataObject() => Raw;

        [JsonIgnore]
        [Obsolete("[Performance] Avoid accessing RawData property, use Raw field instead")]
        public T RawData { get => Raw; set => Raw = value; }
    }
}
