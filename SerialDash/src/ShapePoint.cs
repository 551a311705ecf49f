namespace SerialDash
{
    /// <summary>
    /// One dot of a shape drawn on the 8x8 led matrix, column X and row Y from the top left.
    /// </summary>
    public class ShapePoint
    {
        public int X;
        public int Y;

        public ShapePoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
