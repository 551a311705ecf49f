/*
 * Three floats in X, Y, Z order; SPluginsBikeData_t holds three of them in m_aafRot.
 */
namespace PibosoReader.Models.GPBikes
{
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;
    }
}
