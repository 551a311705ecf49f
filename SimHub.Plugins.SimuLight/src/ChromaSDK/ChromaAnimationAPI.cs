// Stands in for ChromaSDK.ChromaAnimationAPI and ChromaSDK.RazerErrors, the rest of Razer's C# wrapper over the
// native Chroma DLL (beside its types in RzChromaSDK2_CD64_CS.cs, which it takes, so it sits here and not under
// stubs/). The Chroma devices and the native DLL are not here: InitSDK answers that the DLL is not found, so the
// callers report it and start no worker; the other calls do nothing.
namespace ChromaSDK
{
    public static class ChromaAnimationAPI
    {
        public enum Device1D
        {
            ChromaLink,
            Headset,
            Mousepad,
        }

        public enum Device2D
        {
            Keyboard,
            Keypad,
            Mouse,
            KeyboardExtended,
        }

        public static int InitSDK(ref APPINFOTYPE appInfo) => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        public static int Uninit() => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        public static int GetMaxLeds(Device1D device) => 0;

        public static int GetMaxRow(Device2D device) => 0;

        public static int GetMaxColumn(Device2D device) => 0;

        public static int SetEffectCustom1D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        public static int SetEffectCustom2D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        public static int SetCustomColorFlag2D(int device, int[] colors) => RazerErrors.RZRESULT_DLL_NOT_FOUND;

        public static int SetEffectKeyboardCustom2D(int device, int[] colors, int[] keys) => RazerErrors.RZRESULT_DLL_NOT_FOUND;
    }

    public static class RazerErrors
    {
        public const int RZRESULT_SUCCESS = 0;
        public const int RZRESULT_DLL_NOT_FOUND = 6023;

        public static string GetResultString(int result)
        {
            switch (result)
            {
                case RZRESULT_SUCCESS:
                    return "RZRESULT_SUCCESS";
                case RZRESULT_DLL_NOT_FOUND:
                    return "RZRESULT_DLL_NOT_FOUND";
                default:
                    return "RZRESULT " + result;
            }
        }
    }
}
