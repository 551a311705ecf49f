/*
 * Presents several axis controllers as one controller with a single, continuous axis numbering.
 * Register gives each added controller a block of global axis numbers starting at the current axis
 * count. It also records which controller and local axis each global number maps to, and relays
 * the controller's feedback events with the motor number shifted into the global range. Per-axis
 * calls are routed through that map. Whole-device calls such as writing, applying, logging and
 * disposing are repeated over the controllers in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimHub.Plugins.Motion.Outputs.SMC3_V2.Core
{
    public class CompositeSmc3Controller : ISmc3AxisController
    {
        /// <summary>
        /// Registered controllers in order, each paired with the first global axis number assigned
        /// to it.
        /// </summary>
        private readonly List<(ISmc3AxisController, int)> _controllers = new List<(ISmc3AxisController, int)>();
        /// <summary>
        /// Maps each global axis number to its owning controller and that controller's local axis;
        /// its entry count is the composite's axis count.
        /// </summary>
        private readonly Dictionary<int, (ISmc3AxisController, int)> _axisMap = new Dictionary<int, (ISmc3AxisController, int)>();

        public int AxisCount => _axisMap.Count;

        public event EventHandler<Smc3FeedbackEventArgs> FeedbackReceived;
        public event EventHandler<Smc3ConfigurationEventArgs> ConfigurationReceived;

        /// <summary>
        /// An axis number that no registered controller covers throws KeyNotFoundException here, as
        /// it does in every other per-axis lookup below.
        /// </summary>
        public ISmc3AxisController GetController(int axis) => _axisMap[axis].Item1;

        public void Register(ISmc3AxisController controller)
        {
            // A new controller's block starts right after the existing ones: with a 3-axis
            // controller already registered, a 2-axis one gets global axes 3 and 4, mapped to its
            // local axes 0 and 1.
            int baseIndex = AxisCount;

            for (int i = 0; i < controller.AxisCount; i++)
            {
                _axisMap[baseIndex + i] = (controller, i);
            }

            _controllers.Add((controller, baseIndex));

            controller.FeedbackReceived += (s, e) =>
            {
                // baseIndex is captured per registration, so feedback for local motor 1 of the
                // second controller in the example above is raised as axis 4, with this composite
                // as sender.
                int globalAxis = baseIndex + e.Motor;
                FeedbackReceived?.Invoke(this, new Smc3FeedbackEventArgs(globalAxis, e.Feedback));
            };

            // The controller has already been added, so the first registration reads its own flag
            // back; later registrations copy the first controller's setting so that all
            // controllers agree.
            controller.RequestPositionFeedback = _controllers?.FirstOrDefault().Item1?.RequestPositionFeedback ?? false;
        }

        public void SetTargetRelative(int axis, double position)
        {
            var (controller, localAxis) = _axisMap[axis];
            controller.SetTargetRelative(localAxis, position);
        }

        public void WriteTargets()
        {
            foreach (var (controller, _) in _controllers)
            {
                controller.WriteTargets();
            }
        }

        public void SetTargetsRelative(double[] positions)
        {
            // Exactly one position per global axis is required.
            if (positions.Length != AxisCount)
                throw new ArgumentException($"Expected {AxisCount} positions, but got {positions.Length}");

            // Créer un dictionnaire pour chaque contrôleur
            var controllerMap = new Dictionary<ISmc3AxisController, double[]>();

            // Initialiser les tableaux pour chaque contrôleur
            foreach (var (controller, _) in _controllers)
            {
                // Each controller gets an array sized to its own axis count and indexed by its
                // local axis.
                controllerMap[controller] = new double[controller.AxisCount];
            }

            // Distribuer les positions dans les tableaux correspondants
            for (int globalAxis = 0; globalAxis < positions.Length; globalAxis++)
            {
                var (controller, localAxis) = _axisMap[globalAxis];
                // In the example above, global position 4 lands in the second controller's array
                // at index 1.
                controllerMap[controller][localAxis] = positions[globalAxis];
            }

            // Appliquer les positions à chaque contrôleur
            foreach (var kvp in controllerMap)
            {
                // Each controller receives all of its positions in a single call rather than one
                // call per axis.
                kvp.Key.SetTargetsRelative(kvp.Value);
            }
        }

        public Smc3MotorFeedback GetMotorFeedback(int axis)
        {
            var (controller, localAxis) = _axisMap[axis];
            return controller.GetMotorFeedback(localAxis);
        }

        public void Apply()
        {
            foreach (var (controller, _) in _controllers)
            {
                controller.Apply();
            }
        }

        public void LogExternalEvent(string eventName, string message)
        {
            foreach (var (controller, _) in _controllers)
            {
                controller.LogExternalEvent(eventName, message);
            }
        }

        public bool RequestPositionFeedback
        {
            // With no controllers registered, FirstOrDefault yields a default tuple whose
            // controller is null, so the getter returns false.
            get => _controllers.FirstOrDefault().Item1?.RequestPositionFeedback ?? false;
            set
            {
                foreach (var (controller, _) in _controllers)
                {
                    controller.RequestPositionFeedback = value;
                }
            }
        }

        public void SetAllSettings(Smc3MotorSettings settings)
        {
            // Only concrete Smc3Controller instances take settings; other controller types are
            // skipped.
            foreach (var (controller, _) in _controllers)
            {
                if (controller is Smc3Controller smc3)
                {
                    smc3.SetAllSettings(settings);
                }
            }
        }

        public Smc3MotorSettings GetSettings(int globalMotor)
        {
            var (controller, localAxis) = _axisMap[globalMotor];

            if (controller is Smc3Controller smc3)
            {
                return smc3.GetSettings(localAxis);
            }

            // Axes owned by a controller that is not an Smc3Controller get the default settings
            // value.
            return default;
        }

        public void ApplyPendingSettings()
        {
            foreach (var (controller, _) in _controllers)
            {
                if (controller is Smc3Controller smc3)
                {
                    smc3.ApplyPendingSettings();
                }
            }
        }

        public void SendRaw(string packet)
        {
            foreach (var (controller, _) in _controllers)
            {
                if (controller is Smc3Controller smc3)
                {
                    smc3.SendRaw(packet);
                }
            }
        }

        public void Dispose()
        {
            // Disposing the composite disposes every registered controller, so registered
            // controllers are owned by it.
            foreach (var (controller, _) in _controllers)
            {
                controller.Dispose();
            }
        }

        public void KeepAlive()
        {
            foreach (var (controller, _) in _controllers)
            {
                if (controller is Smc3Controller smc3)
                {
                    smc3.KeepAlive();
                }
            }
        }
    }
}
