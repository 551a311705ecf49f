// Stands in for KdTree.KdTree<TKey, TValue> and KdTreeNode of the KdTree library: points with values,
// searched by distance (here by a plain scan over the points).
using System.Collections.Generic;
using System.Linq;
using KdTree.Math;

namespace KdTree
{
    public class KdTreeNode<TKey, TValue>
    {
        public TKey[] Point { get; set; }

        public TValue Value { get; set; }
    }

    public class KdTree<TKey, TValue>
    {
        private readonly List<KdTreeNode<TKey, TValue>> nodes = new List<KdTreeNode<TKey, TValue>>();
        private readonly TypeMath<TKey> math;

        public KdTree(int dimensions, TypeMath<TKey> typeMath)
        {
            math = typeMath;
        }

        public int Count => nodes.Count;

        public bool Add(TKey[] point, TValue value)
        {
            nodes.Add(new KdTreeNode<TKey, TValue> { Point = point, Value = value });
            return true;
        }

        public void Balance()
        {
        }

        /// <summary>The nodes within radius of center, nearest first, at most count of them.</summary>
        public KdTreeNode<TKey, TValue>[] RadialSearch(TKey[] center, TKey radius, int count)
        {
            var radiusSquared = math.Multiply(radius, radius);
            return nodes.Select(n => new { n, d = math.DistanceSquaredBetweenPoints(center, n.Point) })
                .Where(x => math.Compare(x.d, radiusSquared) <= 0)
                .OrderBy(x => x.d, Comparer<TKey>.Create(math.Compare))
                .Take(count).Select(x => x.n).ToArray();
        }
    }
}
