/*
 * Three floats in X, Y, Z order; SPluginsKartData_t holds three of them in m_aafRot.
 */
namespace PibosoReader.Models.KRP
{
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;
    }
}
