using System;
using System.IO;
using System.Formats.Nrbf;
using System.Reflection;
using System.Runtime.Serialization;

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
				// The datagram is read as data only: the binder names the type to fill, and only its
				// fields are set, from the record's members of the same names.
				ClassRecord record = NrbfDecoder.DecodeClassRecord(stream);
				Type type = new MySummerCarReader.PreMergeToMergedDeserializationBinder().BindToType(record.TypeName.AssemblyName?.FullName, record.TypeName.FullName);
				result = Activator.CreateInstance(type);
				foreach (FieldInfo field in type.GetFields())
				{
					field.SetValue(result, record.GetRawValue(field.Name));
				}
			}
			return result;
		}
	}
}
