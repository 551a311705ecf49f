namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    using SimHub.Plugins.Motion.Core.Maths;

    public class SeatPose
    {
        /// <summary>
        /// Angles and translation both come from the inverse transform, so they describe the seat
        /// pose in the same frame. M41–M43 form the translation row of a row-vector matrix.
        /// </summary>
        public SeatPose(MatrixBuilder matrixbuilder)
        {
            var transformMatrix = matrixbuilder.BuildInverseTransformMatrix();

            EulerAngles = matrixbuilder.ExtractEulerAnglesFromInverseTransformMatrix();
            // X, Y and Z are filled from M41, M42 and M43 in that order; reordering the components
            // changes which axis each one reports.
            LocalTranslation = new DVector3(
                transformMatrix.M41, // Sway
                transformMatrix.M42, // Heave
                transformMatrix.M43  // Surge
            );
        }

        public EulerAngles EulerAngles { get; }

        /// <summary>
        /// Represents the local-space translation offsets (SeatPose translation) of the seat.
        /// </summary>
        /// <remarks>
        /// - <b>X</b>: ±Sway translations  
        /// - <b>Y</b>: ±Heave translations  
        /// - <b>Z</b>: ±Surge translations  
        /// - Directions follow a left-handed coordinate system, typical in <b>FM/BeamNG</b>.  
        /// - Sign conventions may need to be reversed for other systems (e.g., <b>SimHub</b>).  
        ///   In SimHub, Surge is measured Forward +/Backward -, Sway is measured Right +/Left -, and Heave is Up +/Down -.
        ///   https://help.opentrack.io/user/filters/mapping/seat_translations/
        /// </remarks>
        public DVector3 LocalTranslation { get; }

        public override string ToString()
        {
            // Formats angles to two decimals and translations to one decimal in millimetres, for
            // example "Yaw:1.50°" and "Sway:12.3mm".
            return $"Yaw:{EulerAngles.YawDegrees:F2}° Pitch:{EulerAngles.PitchDegrees:F2}° Roll:{EulerAngles.RollDegrees:F2}° " +
                   $"Sway:{LocalTranslation.X:F1}mm Surge:{LocalTranslation.Y:F1}mm Heave:{LocalTranslation.Z:F1}mm";
        }
    }
}
