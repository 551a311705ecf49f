/*
 * Names the three coordinate axes X, Y and Z.
 */
namespace GameReaderCommon
{
    public enum AttitudeConverterAxis
    {
        X,
        Y,
        Z
    }
}
