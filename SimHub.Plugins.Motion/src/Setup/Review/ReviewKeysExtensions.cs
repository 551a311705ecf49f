/*
 * Turns a review key's enum name into dotted form, so A_B becomes A.B.
 */
namespace SimHub.Plugins.Motion.Setup.Review
{
    public static class ReviewKeysExtensions
    {
        public static string ToReviewKey(this ReviewKey key)
        {
            return key.ToString().Replace('_', '.');
        }
    }
}
