using System;
using System.Windows;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Equals compares only IsFullScreen, TopMost, AllowTransparency and Position.
    /// CloseOnMonitorLoss, NoWindowActivate and TargetScreen are ignored. GetHashCode is not
    /// overridden.
    /// </summary>
    public class WindowPositionSettings : IEquatable<WindowPositionSettings>
    {
        /// <summary>
        /// Gets or sets a value indicating whether [is full screen].
        /// </summary>
        /// <value><c>true</c> if [is full screen]; otherwise, <c>false</c>.</value>
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public Rect? Position { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [top most].
        /// </summary>
        /// <value><c>true</c> if [top most]; otherwise, <c>false</c>.</value>
        public bool TopMost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow to be visible when transparent].
        /// </summary>
        /// <value><c>true</c> if [allow to be visible when transparent]; otherwise, <c>false</c>.</value>
        public bool? AllowTransparency { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [close on monitor loss].
        /// </summary>
        /// <value><c>true</c> if [close on monitor loss]; otherwise, <c>false</c>.</value>
        public bool CloseOnMonitorLoss { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether prevent automatic window focus on show.
        /// </summary>
        /// <value><c>true</c> if do not automatically focus; otherwise, <c>false</c>.</value>
        public bool NoWindowActivate { get; set; } = true;

        /// <summary>
        /// Gets or sets the target screen.
        /// </summary>
        /// <value>The target screen.</value>
        public TaltaZa.MonitorExtendedInfos.Monitor TargetScreen { get; set; }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false" />.
        /// </returns>
        public bool Equals(WindowPositionSettings other)
        {
            if (other is null)
                return false;

            if (other.IsFullScreen != IsFullScreen)
                return false;

            if (other.TopMost != TopMost)
                return false;

            if (other.AllowTransparency != AllowTransparency)
                return false;

            // Two null positions count as equal. A null and a set position are never equal. Once
            // HasValue matches, the nested check compares the values.
            if (other.Position.HasValue != Position.HasValue)
                return false;

            if (other.Position.HasValue)
            {
                if (Position.HasValue)
                {
                    if (!other.Position.Value.Equals(Position.Value))
                        return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            // Example: "N/A, Normal" when no position is stored.
            return $"{Position?.ToString() ?? "N/A"}, {(IsFullScreen ? "Fullscreen" : "Normal")}";
        }
    }
}
