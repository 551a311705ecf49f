/*
 * Packed X, Y, Z floats, twelve bytes with no padding, for binary marshalling.
 */
using System.Runtime.InteropServices;
namespace GSIReader.Rennsport.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FVector
    {
        public float X;
        public float Y;
        public float Z;
    }

}
