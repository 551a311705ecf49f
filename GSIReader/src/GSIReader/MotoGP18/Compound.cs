/*
 * Names three compounds by the even codes 2, 4 and 6.
 */
namespace GSIReader.MotoGP18
{
    public enum Compound
    {
        Soft = 2,
        Medium = 4,
        Hard = 6
    }
}
