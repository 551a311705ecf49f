using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace GSIReader.MySummerCar
{
    public class MySummerCarReader : GameReaderCommon.UDP.UDPTelemetryReaderBase<GSIReader.MySummerCar.DataPacket>
    {
        public MySummerCarReader()
            : base(18888)
        {

        }
		public override DataPacket Convert(byte[] data)
        {
			return deserialize(data) as DataPacket;
		}

		private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
		{
			/// <summary>
			/// Every type name in the stream maps to DataPacket, whatever assembly wrote it, so the
			/// sender's assembly identity need not match.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				return typeof(DataPacket);
			}
		}

		private static object deserialize(byte[] param)
		{
			object result = null;
			using (MemoryStream stream = new MemoryStream(param))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new MySummerCarReader.PreMergeToMergedDeserializationBinder();
				// A root that is not a DataPacket becomes null here instead of throwing.
				result = (binaryFormatter.Deserialize(stream) as DataPacket);
			}
			return result;
		}
	}
}
