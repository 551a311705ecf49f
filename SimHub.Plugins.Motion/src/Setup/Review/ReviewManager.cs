/*
 * Holds the review blocks registered for one component and answers which of them need review, with
 * a user-editable bypass list that excludes keys by name. Blocks are kept in registration order
 * and are unique by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Setup.Review
{
    public class ReviewManager
    {
        private readonly List<ReviewBlock> _blocks = new();
        public List<string> BypassReviewKeys { get; } = new();

        public void Clear()
        {
            _blocks.Clear();
        }

        public void Register(ReviewKey key, ReviewDefaultBehaviour behaviour)
        {
            // A key registered twice keeps its first behaviour; later calls are ignored.
            if (_blocks.Any(b => b.Key == key))
                return;

            _blocks.Add(new ReviewBlock(key, behaviour));
        }

        public ReviewBlock? GetReviewBlock(string key)
        {
            return _blocks.FirstOrDefault(b => b.Key.ToString().Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerable<ReviewBlock> GetReviewBlocks()
        {
            return _blocks;
        }

        public IEnumerable<ReviewBlock> GetByBehaviour(params ReviewDefaultBehaviour[] behaviours)
        {
            var filter = behaviours.ToHashSet();
            // The result is lazily evaluated, so BypassReviewKeys is read when it is enumerated;
            // bypass entries are trimmed and matched case-insensitively against the enum name.
            return _blocks.Where(b => filter.Contains(b.DefaultBehaviour) && !BypassReviewKeys.Any(i => b.Key.ToString().Equals(i.Trim(), StringComparison.InvariantCultureIgnoreCase)));
        }

        public string AvailableReviewKeys => string.Join(", ", _blocks.Select(b => b.Key.ToString()));
    }
}
