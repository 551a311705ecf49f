/*
 * One parsed ride sample. The three index fields are float-typed although they are parsed as
 * integers, and the reader sets the name strings from them.
 */
namespace GSIReader.EpicRollerCoasters.Models
{
    public class EpicRollerCoastersTelemetry
    {
        public float speed;
        public float vibrationIntensity;
        public float vibrationFrequency;
        public float yaw;
        public float pitch;
        public float roll;
        public float heave;
        public float sway;
        public float surge;
        public float yawVel;
        public float pitchVel;
        public float rollVel;

        public float rideIndex;
        public float carIndex;
        public float gunIndex;

        public string rideName;
        public string carName;
        public string gunName;

        [GameReaderCommon.DoNotExpose]
        public string OriginalString
        {
            get;
            internal set;
        }
    }
}
