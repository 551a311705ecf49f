/*
 * Moves an output position toward a target under a speed cap and an acceleration cap, using the
 * clock time between Update calls as the step. Its state is the last position, velocity and call
 * time; Reset puts it at a position at rest and restarts the clock.
 */
using System;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData;

public class MotionCompensationLimiter
{
    private double _lastPosition;

    private double _lastVelocity;

    private DateTime _lastUpdateTime;

    public double MaxSpeed { get; set; } = 300; // units per second

    public double MaxAcceleration { get; set; } = 20; // units per second^2

    public MotionCompensationLimiter()
    {
        _lastUpdateTime = DateTime.UtcNow;
    }

    public double Update(double targetPosition)
    {
        var now = DateTime.UtcNow;
        // The first step is timed from construction or Reset; a zero or negative dt returns the
        // old position unchanged.
        var dt = (now - _lastUpdateTime).TotalSeconds;
        _lastUpdateTime = now;

        if (dt <= 0)
        {
            return _lastPosition;
        }

        var deltaPosition = targetPosition - _lastPosition;
        if (Math.Abs(deltaPosition) < 0.00001 && Math.Abs(_lastVelocity) < 0.00001)
        {
            _lastPosition = targetPosition;
            _lastVelocity = 0;
            return _lastPosition;
        }

        // Example: velocity 10 and acceleration 20 give 100/40 = 2.5 units of braking distance, so
        // a gap at or below that decelerates.
        var requiredBrakeStraightDistance = _lastVelocity * _lastVelocity / (2 * MaxAcceleration);
        double varAcceleration;
        if (Math.Abs(deltaPosition) <= requiredBrakeStraightDistance)
        {
            varAcceleration = -Math.Sign(_lastVelocity) * MaxAcceleration;
        }
        else
        {
            varAcceleration = Math.Sign(deltaPosition) * MaxAcceleration;
        }

        _lastVelocity += varAcceleration * dt;

        if (Math.Abs(_lastVelocity) > MaxSpeed)
        {
            _lastVelocity = Math.Sign(_lastVelocity) * MaxSpeed;
        }

        _lastPosition += _lastVelocity * dt;

        // Don't overshoot the target position
        if (Math.Sign(deltaPosition) != Math.Sign(targetPosition - _lastPosition))
        {
            _lastPosition = targetPosition;
            _lastVelocity = 0;
        }

        return _lastPosition;
    }

    public void Reset(double position)
    {
        _lastPosition = position;

        _lastVelocity = 0;

        _lastUpdateTime = DateTime.UtcNow;
    }
}
