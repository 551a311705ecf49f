/*
 * Holds left, right and center levels twice: working values filled from an OutputStatusResult, and
 * Display copies. CopyFromAndTruncate changes only the working values; the Display values follow
 * only when UpdateDisplay runs, so the caller chooses when they catch up. Reset zeroes both sets
 * together.
 */
using PropertyChanged;
using TaltaZa.Extensions;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Settings
{
    [AddINotifyPropertyChangedInterface]
    public class OutputStatus
    {
        public double Left { get; private set; }
        public double Right { get; private set; }
        public double Center { get; private set; }
        public double LeftDisplay { get; private set; }
        public double RightDisplay { get; private set; }
        public double CenterDisplay { get; private set; }
        internal void CopyFromAndTruncate(OutputStatusResult outputStatus)
        {
            // Each incoming value passes through Clamp(0, 100); the Display values are not touched
            // here.
            Left = outputStatus.Left.Clamp(0, 100);
            Right = outputStatus.Right.Clamp(0, 100);
            Center = outputStatus.Center.Clamp(0, 100);
        }
        internal void Reset()
        {
            Left = 0;
            Right = 0;
            Center = 0;
            UpdateDisplay();
        }
        internal void UpdateDisplay()
        {
            LeftDisplay = Left;
            RightDisplay = Right;
            CenterDisplay = Center;
        }
    }
}
