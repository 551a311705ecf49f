using InSimDotNet.Out;
using System;

namespace LFSReader
{
    /// <summary>
    /// Mutable copy of an OutSim motion packet, so the values outlive the library's event object.
    /// </summary>
    public class OutSimEventArgsEx
    {
        /// <summary>
        /// The source must not be null. All fields are copied directly without conversion.
        /// </summary>
        public OutSimEventArgsEx(OutSimEventArgs outsim)
        {
          
            Time = outsim.Time;
            AngVel = outsim.AngVel;
            Heading = outsim.Heading;
            Pitch = outsim.Pitch;
            Roll = outsim.Roll;
            Accel = outsim.Accel;
            Vel = outsim.Vel;
            Pos = outsim.Pos;
            ID = outsim.ID;
        }

        /// <summary>
        /// Parameterless constructor that leaves every field at its default.
        /// </summary>
        public OutSimEventArgsEx() { }

        /// <summary>
        /// Time as carried in the packet.
        /// </summary>
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Gets the angular velocity.
        /// </summary>
        /// <value>
        /// The ang vel.
        /// </value>
        public InSimDotNet.Vector AngVel { get; set; }

        /// <summary>
        /// Gets the heading.
        /// </summary>
        /// <value>
        /// The heading.
        /// </value>
        public float Heading { get; set; }

        /// <summary>
        /// Gets the pitch.
        /// </summary>
        /// <value>
        /// The pitch.
        /// </value>
        public float Pitch { get; set; }

        /// <summary>
        /// Gets the roll.
        /// </summary>
        /// <value>
        /// The roll.
        /// </value>
        public float Roll { get; set; }

        /// <summary>
        /// Gets the velocity of the player's car.
        /// </summary>
        /// <value>
        /// The velocity.
        /// </value>
        public InSimDotNet.Vector Vel { get; set; }

        /// <summary>
        /// Gets the acceleration.
        /// </summary>
        /// <value>
        /// The acceleratione.
        /// </value>
        public InSimDotNet.Vector Accel { get; set; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public InSimDotNet.Vec Pos { get; set; }

        /// <summary>
        /// Gets the client unique identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ID { get; set; }
    }
}
