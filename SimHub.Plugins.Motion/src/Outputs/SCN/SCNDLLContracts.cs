/*
 * Declares the managed shapes for calls into a native servo-drive library: a fixed-layout buffer
 * struct and one delegate type per exported function, each returning int. COMPACK has to go
 * through initialize before it is passed by ref, because a default struct leaves both arrays null.
 * The parameter-read/write and point-read/write delegates take COMPACK by ref, so the library can
 * read from it or fill it in place.
 */
using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.Outputs.SCN
{
    public static class SCNDLLContracts
    {
        /// <summary>
        /// Carries 31 address/data pairs. ByValArray lays each array out inline as a fixed block,
        /// so the arrays are sized to match SizeConst.
        /// </summary>
        public struct COMPACK
        {
            /// <summary>
            /// A C# long is 64-bit, so each slot marshals as 8 bytes, or 31 × 8 = 248 bytes per
            /// array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
            public long[] address;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
            public long[] data;

            /// <summary>
            /// Allocates both arrays and numbers address with its own index, so address[5] = 5.
            /// Every data slot is left at 0.
            /// </summary>
            public void initialize()
            {
                this.address = new long[31];
                this.data = new long[31];
                // The inclusive bound Length - 1 makes the loop visit indices 0 through 30.
                for (int i = 0; i <= this.address.Length - 1; i++)
                {
                    this.address[i] = i;
                }
            }
        }

        // All unmanaged function pointer types
        public delegate int DLL_CHECK_ALRM(int axis);
        public delegate int DLL_CHECK_PFIN(int axis);
        public delegate int DLL_CHECK_STATUS(int axis);
        public delegate int DLL_CLOSE_TMBS();
        public delegate int DLL_GET_CURRENT_BAUD();
        public delegate int DLL_GET_SIO_ERROR();
        public delegate int DLL_GET_TMBS_STATE();
        public delegate int DLL_INIT_TMBS();
        /// <summary>
        /// axes_info is by ref so the library can write a value back into the caller's int.
        /// </summary>
        public delegate int DLL_INIT_TMBS_CONFIG(string port, int baud, int nrt, bool reset, bool automatic, ref int axes_info);
        public delegate int DLL_LOAD_PARAM(int axis);
        public delegate int DLL_MOVE_ABS(int axis, int position);
        public delegate int DLL_MOVE_INC(int axis, int distance);
        public delegate int DLL_MOVE_JOG(int axis, int distance);
        public delegate int DLL_MOVE_ORG(int axis, int position);
        /// <summary>
        /// This attribute applies only to DLL_MOVE_POINT. The other delegates take the default
        /// calling convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate int DLL_MOVE_POINT(int axis, int point);
        public delegate int DLL_MOVE_ROTATE(int axis, int dir, int speed, int accel);
        public delegate int DLL_READ_PARAM(int axis, ref COMPACK dst);
        public delegate int DLL_READ_POINT(int axis, int point, ref COMPACK dst);
        public delegate int DLL_READ_SVMEM(int axis, int address, ref int dst);
        public delegate int DLL_RESET_ALARM(int axis);
        public delegate int DLL_SELECT_SVPARM(int axis, int gain_sel, int svparm);
        public delegate int DLL_SET_SOFF(int axis);
        public delegate int DLL_SET_SON(int axis);
        public delegate int DLL_WRITE_INPOS(int axis, int width);
        public delegate int DLL_WRITE_PARAM(int axis, ref COMPACK src);
        public delegate int DLL_WRITE_POINT(int axis, int point, ref COMPACK src);
        public delegate int DLL_WRITE_POSITION(int axis, int position);
        public delegate int DLL_WRITE_SVMEM(int axis, int address, ref int dst);
        public delegate int DLL_WRITE_TRQLIM(int axis, int atstop, int atmovement);
        public delegate int DLL_WRITE_VELOCITY(int axis, int vcmd, int acmd);
    }
}
