/*
 * Read-only view of one car for a map display, giving its identity, position, class colours,
 * connection state and coordinates.
 */
namespace GameReaderCommon
{
    public interface IMapOpponent
    {
        bool IsPlayer { get; }

        /// <summary>
        /// Coordinates come as a plain double array whose length is not fixed here.
        /// </summary>
        double[] Coordinates { get; }

        /// <summary>
        /// Nullable, so an implementation can leave the garage state without a value.
        /// </summary>
        bool? IsCarInGarage { get; }

        string CarClassTextColor { get; }

        string CarClass { get; }

        string CarClassColor { get; }

        int PositionInClass { get; }

        int Position { get; }

        bool IsConnected { get; }

        string Name { get; }

        string Id { get; }

        string Initials { get; }
    }
}
