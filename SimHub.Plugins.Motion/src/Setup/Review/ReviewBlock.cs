/*
 * Pairs a review key with its default behaviour, as stored by ReviewManager; ToString shows the
 * key followed by the behaviour in parentheses.
 */
namespace SimHub.Plugins.Motion.Setup.Review
{
    public class ReviewBlock
    {
        public ReviewKey Key { get; }
        public ReviewDefaultBehaviour DefaultBehaviour { get; }

        public ReviewBlock(ReviewKey key, ReviewDefaultBehaviour behaviour)
        {
            Key = key;
            DefaultBehaviour = behaviour;
        }

        public override string ToString() => $"{Key} ({DefaultBehaviour})";
    }
}
