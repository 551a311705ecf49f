/*
 * Holds up to four per-matrix results in slots 0 to 3, creating each slot lazily on first write.
 * Callers pick a slot with GetMatrixResult or WithTarget. The container then resizes, clones,
 * compares or merges the slots together, and empty slots stay null and are skipped by these bulk
 * operations.
 */
using PropertyChanged;
using System;
using System.Drawing;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    [AddINotifyPropertyChangedInterface]
    public class MultiMatrixResult : IEquatable<MultiMatrixResult>
    {

        /// <summary>
        /// Fixed four slots; a null entry means that matrix has no content yet.
        /// </summary>
        private MatrixResult[] results = new MatrixResult[4];

        /// <summary>
        /// Returns a new array, so callers cannot replace slots, but the MatrixResult objects in it
        /// are the same instances.
        /// </summary>
        public MatrixResult[] GetResults()
        {
            return results.ToArray();
        }

        internal static MultiMatrixResult Create()
        {
            return new MultiMatrixResult()
            {

            };
        }

        /// <summary>
        /// Indexes above 3 yield null. With autoAdd false, a missing slot gets a fresh result that
        /// is not stored, so reading does not fill the slot.
        /// </summary>
        public MatrixResult GetMatrixResult(int targetMatrix, bool autoAdd = true)
        {
            if (targetMatrix > 3)
            {
                return null;

            }
            var matrixResult = results[targetMatrix];

            if (matrixResult == null)
            {
                matrixResult = MatrixResult.Create();

                if (autoAdd)
                {
                    results[targetMatrix] = matrixResult;
                }
            }

            return matrixResult;

        }
        public MultiMatrixResult WithTarget(int targetMatrix, Action<MatrixResult> action)
        {
            action(GetMatrixResult(targetMatrix, autoAdd: true));

            return this;
        }


        /// <summary>
        /// Compares slot by slot: two null slots match, a null slot against a filled slot fails,
        /// and filled slots defer to MatrixResult.Equals.
        /// </summary>
        public bool Equals(MultiMatrixResult other)
        {
            if (other == null)
            {
                return false;
            }

            for (int i = 0; i < results.Length; i++)
            {
                if (other.results[i] != null || results[i] != null)
                {
                    if (other.results[i] == null && results[i] != null)
                    {
                        return false;
                    }

                    if (other.results[i] != null && results[i] == null)
                    {
                        return false;
                    }

                    if (!other.results[i].Equals(results[i]))
                    {
                        return false;
                    }


                    if (!other.results[i].Equals(results[i]))
                    {
                        return false;
                    }

                }
            }

            return true;
        }

        public void SetSize(int width, int height)
        {
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i] != null)
                {
                    results[i].SetSize(width, height);
                }
            }
        }

        /// <summary>
        /// Each non-null slot is cloned and null slots stay null.
        /// </summary>
        internal MultiMatrixResult Clone()
        {
            return new MultiMatrixResult
            {
                results = results.Select(i => i?.Clone()).ToArray()
            };
        }

        /// <summary>
        /// Source slots are shifted by startPositionMatrix. For example, start 2 maps source 0 and
        /// 1 to slots 2 and 3, while source 2 and 3 map to 4 and 5, where GetMatrixResult returns
        /// null and the merge is skipped.
        /// </summary>
        internal void Merge(int startPositionMatrix, MultiMatrixResult containerResult)
        {
            for (int i = 0; i < containerResult.results.Length; i++)
            {
                var sourceMatrix = containerResult.results[i];

                if (sourceMatrix != null)
                {
                    var targetMatrix = GetMatrixResult(i + startPositionMatrix);
                    targetMatrix?.Merge(sourceMatrix);
                }
            }
        }

        /// <summary>
        /// Creates the slot if needed before filling the rectangle.
        /// </summary>
        internal void Fill(int matrixIndex, int positionX, int positionY, int width, int height, Color color)
        {
            GetMatrixResult(matrixIndex).Fill(positionX, positionY, width, height, color);
        }
    }
}
