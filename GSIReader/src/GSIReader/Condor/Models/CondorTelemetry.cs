/*
 * Plain float fields that CondorReader fills by name from the simulator's text datagrams, so each
 * field name must match a key exactly; fields whose key never arrives stay 0.
 */
namespace GSIReader.Condor.Models
{
    public class CondorTelemetry
    {
        //Time in milisecond
        public float timeMs;
        /// <summary>
        /// Clock in hours; CondorReader derives timeMs from it.
        /// </summary>
        public float time;
        public float airspeed;
        public float altitude;
        public float vario;
        public float evario;
        public float nettovario;
        public float integrator;
        public float compass;
        public float yawstringangle;
        public float radiofrequency;
        public float yaw;
        public float pitch;
        public float bank;
        public float quaternionx;
        public float quaterniony;
        public float quaternionz;
        public float quaternionw;
        public float ax;
        public float ay;
        public float az;
        public float vx;
        public float vy;
        public float vz;
        public float rollrate;
        public float pitchrate;
        public float yawrate;
        public float gforce;
        public float height;
        public float wheelheight;
        public float turbulencestrength;
        public float surfaceroughness;
        public float MC;
        public float water;

        /// <summary>
        /// Whole decoded datagram text. As a property rather than a field, it is never matched by
        /// the reflection lookup, and only this assembly can set it.
        /// </summary>
        [GameReaderCommon.DoNotExpose]
        public string OriginalString
        {
            get;
            internal set;
        }
    }
}
