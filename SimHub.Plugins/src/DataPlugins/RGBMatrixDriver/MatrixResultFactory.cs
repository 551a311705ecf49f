/*
 * Shortcut constructors for MultiMatrixResult: each overload starts from an empty result. When a
 * target is given, it puts a position on that matrix slot and lets the caller set up the slot
 * further.
 */
using System;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver
{
    public static class MatrixResultFactory
    {
        public static MultiMatrixResult CreateResult( )
        {
            return MultiMatrixResult.Create();
        }
        public static MultiMatrixResult CreateResult(int PositionX, int PositionY, int target)
        {
            return CreateResult(PositionX, PositionY, target, null);

        }
        /// <summary>
        /// The position is written before the callback runs, so the action can override it; a null
        /// action just leaves the position set.
        /// </summary>
        public static MultiMatrixResult CreateResult(int positionX, int positionY, int target, Action<MatrixResult> action)
        {
            return MultiMatrixResult.Create().WithTarget(target, matrixResult =>
            {
                matrixResult.PositionX = positionX;
                matrixResult.PositionY = positionY;

                action?.Invoke(matrixResult);
            
            });
        }

    }
}
