using System.Runtime.InteropServices;
namespace GSIReader.Wreckfest2.Models
{
    // 21 bytes

    /// <summary>
    /// Contains a participant's damage states.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantDamage
    {
        /// <summary>
        /// Damage states packed as bit fields, three bits per part.
        /// </summary>
        [MarshalAs(
            UnmanagedType.ByValArray,
            SizeConst = Const.DAMAGE_BYTES_PER_PARTICIPANT
        )]
        public byte[] damageStates;                                 // 00..14
    }
}
