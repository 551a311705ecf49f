using System;
using System.Drawing;

namespace ProSwitchPanelSDK.Models
{
    public class ColorState: IEquatable<ColorState>
    {
        public ColorState(Color color, uint brightness)
        {
            Color = color;
            Brightness = brightness;
        }

        public ColorState() { }

        public Color Color { get; set; }

        public uint Brightness { get; set; }

        public override bool Equals(Object obj) => Equals(obj as ColorState);

        /// <summary>
        /// Compares Color by ToArgb, so a named colour and an unnamed colour with the same
        /// components count as equal, which Color's own equality would not.
        /// </summary>
        public bool Equals(ColorState p)
        {
            // If parameter is null, return false.
            if (Object.ReferenceEquals(p, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            return (Color.ToArgb() == p.Color.ToArgb()) && Brightness == p.Brightness;
        }

        /// <summary>
        /// Hashes the same ToArgb value that Equals uses, so equal states get equal hashes.
        /// </summary>
        public override int GetHashCode() => (Color.ToArgb(), Brightness).GetHashCode();

        public static bool operator ==(ColorState lhs, ColorState rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(ColorState lhs, ColorState rhs) => !(lhs == rhs);

        /// <summary>
        /// Overwrites this instance's values so existing references see the change.
        /// </summary>
        internal void CopyFrom(ColorState colorState)
        {
            Color = colorState.Color;
            Brightness = colorState.Brightness;
        }
    }
}
