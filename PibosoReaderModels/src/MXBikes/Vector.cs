/*
 * Three floats stored one after another in the order X, Y, Z.
 */
namespace PibosoReader.Models.MXBikes {
  public struct Vector {
    public float X, Y, Z;
  }
}
