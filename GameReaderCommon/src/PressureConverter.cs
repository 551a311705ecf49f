/*
 * Static pressure conversions using fixed factors: 100 kPa per bar, 0.1450377 psi per kPa and
 * 14.50377 psi per bar. The same-unit methods return their input unchanged.
 */
namespace GameReaderCommon
{
    public static class PressureConverter
    {
        public static double KiloPascalToBar(double kpa)
        {
            return (kpa/100);
        }

        public static double BarToKiloPascal(double bar)
        {
            return (bar*100);
        }

        public static double KiloPascalToPsi(double kpa)
        {
            return (kpa * 0.1450377);
        }
        public static double PascalToPsi(double pa)
        {
            // Pascals are first divided by 1000 to get kilopascals; for example, 200000 Pa gives
            // 200 kPa, about 29.01 psi.
            return ((pa / 1000) * 0.1450377);
        }

        public static double PsiToKiloPascal(double psi)
        {
            return (psi*6.89476);
        }
        
        public static double BarToPsi(double bar)
        {
            return (bar*14.50377);
        }


        public static double PsiToBar(double psi)
        {
            return (psi*0.0689476);
        }

        public static double PsiToPsi(double psi)
        {
            return psi;
        }

        public static double BarToBar(double bar)
        {
            return bar;
        }

    }
}
