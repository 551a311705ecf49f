using System;

namespace SimHub.Plugins.Motion.Core
{
    /// <summary>
    /// Outcome of FindValue. When Found is false, ResultValue is the last input tried and matches
    /// EvaluatedValue and FinalError.
    /// </summary>
    public class BinarySearchResult
    {
        public double ResultValue { get; }
        public bool Found { get; }
        public int Iterations { get; }
        public double FinalError { get; }
        public double EvaluatedValue { get; }
        public double Target { get; }
        public double InitialLowerBound { get; }
        public double InitialUpperBound { get; }
        public double AcceptablePrecision { get; }

        public BinarySearchResult(double resultValue, bool found, int iterations,
            double finalError, double evaluatedValue, double target,
            double initialLowerBound, double initialUpperBound, double acceptablePrecision)
        {
            ResultValue = resultValue;
            Found = found;
            Iterations = iterations;
            FinalError = finalError;
            EvaluatedValue = evaluatedValue;
            Target = target;
            InitialLowerBound = initialLowerBound;
            InitialUpperBound = initialUpperBound;
            AcceptablePrecision = acceptablePrecision;
        }
    }

    /// <summary>
    /// Provides utility methods for finding values using binary search algorithm.
    /// </summary>
    public static class BinarySearchUtil
    {
        /// <summary>
        /// Uses binary search to find a value that when processed by the evaluator function
        /// produces a result within acceptable precision of the target value.
        /// </summary>
        /// <param name="evaluator">A function that takes a value and returns the processed result</param>
        /// <param name="target">The target value to match</param>
        /// <param name="lowerBound">Initial lower bound for the search range</param>
        /// <param name="upperBound">Initial upper bound for the search range</param>
        /// <param name="acceptablePrecision">The acceptable difference between the result and target</param>
        /// <param name="maxIterations">Maximum number of iterations to perform</param>
        /// <returns>A BinarySearchResult containing the found value and search metadata</returns>
        public static BinarySearchResult FindValue(
            EvaluatorDelegate evaluator,
            double target,
            double lowerBound,
            double upperBound,
            double acceptablePrecision,
            int maxIterations)
        {
            // Store initial bounds for the result
            double initialLowerBound = lowerBound;
            double initialUpperBound = upperBound;

            // Variables to track the best result found
            double resultValue = (lowerBound + upperBound) / 2;
            // If maxIterations is 0 or less, nothing is evaluated: the result is the midpoint of
            // the bounds, with Found false, Iterations 0 and both error values 0.
            int iterations = 0;
            double finalError = 0;
            double evaluatedValue = 0;

            // Perform binary search with a fixed maximum number of iterations
            for (int i = 0; i < maxIterations; i++)
            {
                // ResultValue is not advanced after the last evaluation, so a failed result still
                // pairs the input with its own output.
                iterations = i + 1;

                // Evaluate current guess
                evaluatedValue = evaluator.Invoke(resultValue);
                // Negative means the evaluator overshot, which lowers the upper bound. This
                // assumes the evaluator rises with its input. Example: f(x)=x, target 4, bounds
                // 0..10 gives guesses 5, 2.5, 3.75, 4.375... If the target is outside the range,
                // guesses close in on the nearer bound and Found stays false.
                finalError = target - evaluatedValue;

                // Check if we've found a value close enough to the target
                if (Math.Abs(finalError) < acceptablePrecision)
                {
                    // The comparison is strict, so a precision of 0 never reports Found.
                    return new BinarySearchResult(
                        resultValue, true, iterations, finalError, evaluatedValue,
                        target, initialLowerBound, initialUpperBound, acceptablePrecision);
                }

                // Adjust bounds based on evaluation
                if (finalError < 0)
                    upperBound = resultValue;
                else
                    lowerBound = resultValue;

                // Prepare for next iteration if we're going to continue
                if (i < maxIterations - 1)
                    resultValue = (lowerBound + upperBound) / 2;
            }

            // We've reached max iterations without finding a value within precision
            return new BinarySearchResult(
                resultValue, false, iterations, finalError, evaluatedValue,
                target, initialLowerBound, initialUpperBound, acceptablePrecision);
        }
    }
}
