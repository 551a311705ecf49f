namespace LanleLio.Interfaces
{
    /// <summary>
    /// A device driver that drives haptic motors.
    /// </summary>
    public interface IMotorsDriver : IUSBDriver
    {
        /// <summary>
        /// Sends the motor states; unless forced, only when they changed. True when something was sent.
        /// </summary>
        bool SendMotors(MotorStates states, bool force);
    }
}
