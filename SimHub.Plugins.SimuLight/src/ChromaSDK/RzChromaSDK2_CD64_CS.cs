/*
 * Declares plain data types laid out for passing to native code: a GUID wrapper, effect and stream
 * status codes, an app description record and a device info record. None of them has behavior.
 */
using System.Runtime.InteropServices;

using ChromaSDK.Stream;

namespace ChromaSDK

{
	public struct FChromaSDKGuid
	{
		private System.Guid Data;
	}
} // namespace ChromaSDK


namespace ChromaSDK

{
	/// <summary>
	/// Members get implicit values from 0 upward in declaration order, so inserting or reordering
	/// one shifts every later value.
	/// </summary>
	public enum EFFECT_TYPE
	{
		CHROMA_NONE,
		CHROMA_WAVE,
		CHROMA_SPECTRUMCYCLING,
		CHROMA_BREATHING,
		CHROMA_BLINKING,
		CHROMA_REACTIVE,
		CHROMA_STATIC,
		CHROMA_CUSTOM,
		CHROMA_RESERVED,
		CHROMA_INVALID
	}


	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct APPINFOTYPE
	{
		/// <summary>
		/// ByValTStr embeds each string inline as a fixed buffer of SizeConst Unicode characters,
		/// which keeps the struct's size fixed.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Title;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
		public string Description;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Author_Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Author_Contact;
		public uint SupportedDevice;
		public uint Category;
	};

	public struct DEVICE_INFO_TYPE
	{
		public int DeviceType;
		public uint Connected;
	};
} // namespace ChromaSDK
namespace ChromaSDK.Stream

{ // namespace ChromaSDK.Stream
	public enum StreamStatusType
	{
		READY,
		AUTHORIZING,
		BROADCASTING,
		WATCHING,
		NOT_AUTHORIZED,
		BROADCAST_DUPLICATE,
		SERVICE_OFFLINE,
	}
} // namespace ChromaSDK.Stream
