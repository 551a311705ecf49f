/*
 * Smooths a stream of samples with a five-tap symmetric filter. It keeps the last five inputs in a
 * ring buffer and divides the weighted sum by the coefficient total, so a steady input passes
 * through unchanged.
 */
namespace SimHub.Plugins.Motion.Core
{
    public class FIRFilter
    {
        int k;
        double[] values = new double[5];

        // gain should be sum of coef.
        private double[] coef = new double[] { 0.021, 0.096, 0.146, 0.096, 0.021 };
        public double gain = 0.38;

        public FIRFilter()
        {
            k = 0;
            for (int i = 0; i < 5; i++)
            {
                values[i] = 0.0;
            }
        }

        public double process(double input)
        {
            double sum = 0.0;
            values[k] = input;
            for (int i = 0; i < 5; i++)
            {
                sum += coef[i] * values[(i + k) % 5];
            }
            // The coefficients add up to 0.38, so after five calls with input 1 this returns
            // exactly 1.
            sum /= gain;
            k = (k + 1) % 5;
            return (sum);
        }

    }
}
