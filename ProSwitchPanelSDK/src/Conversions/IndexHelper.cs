namespace ProSwitchPanelSDK.Conversions
{
    /// <summary>
    /// Converts between logical button numbers (row by row, four to a row, five rows) and the panel's
    /// native LED and button indexes.
    /// </summary>
    public static class IndexHelper
    {
        private const int Columns = 4;

        /// <summary>
        /// Native LED index (group number minus one) of each logical button, as the panel's LED save
        /// files number them (see Animation.ImportLM in 036).
        /// </summary>
        private static readonly int[] LogicToNative = { 4, 5, 8, 9, 3, 6, 7, 10, 2, 13, 12, 11, 1, 14, 15, 16, 0, 19, 18, 17 };

        private static readonly int[] NativeToLogic = Invert(LogicToNative);

        private static int[] Invert(int[] map)
        {
            var result = new int[map.Length];
            for (int i = 0; i < map.Length; i++)
            {
                result[map[i]] = i;
            }
            return result;
        }

        public static int MapLogicLedIndexToNative(int logicIndex)
        {
            return LogicToNative[logicIndex];
        }

        /// <summary>
        /// Button bits follow the native order of the button's own LED.
        /// </summary>
        public static int MapNativeButtonIndexToLogic(int nativeIndex)
        {
            return NativeToLogic[nativeIndex];
        }

        public static int GetX(int logicIndex)
        {
            return logicIndex % Columns;
        }

        public static int GetY(int logicIndex)
        {
            return logicIndex / Columns;
        }
    }
}
