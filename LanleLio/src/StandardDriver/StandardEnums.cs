namespace LanleLio.StandardDriver
{
    public enum StandardDeviceInformationsState
    {
        ConnectionFailed,
        NoResponse,
        OK,
        InvalidFirmwareVersion
    }

    public enum StandardDiscovery
    {
        /// <summary>
        /// Values are grouped by tens: LED devices, then matrix, then fans.
        /// </summary>
        DEVICETYPE_UNSPECIFIED = 0,
        DEVICETYPE_LEDS = 1,
        DEVICETYPE_LEDS_PLUS_DALRATRA = 2,
        DEVICETYPE_LEDS_PLUS_USBD480 = 3,
        DEVICETYPE_LEDS_PLUS_MONITOR = 4,

        DEVICETYPE_MATRIX = 11,
        DEVICETYPE_MATRIX_PLUS_LEDS = 12,

        DEVICETYPE_FANS = 21,

        /// <summary>
        /// The firmware builder's device kinds: their names are written as the DEVICE_TYPE token of
        /// the generated firmware header.
        /// </summary>
        MAIN_LEDS,
        MAIN_LEDS_PROTOCOL_V2OVER12C,
        MAIN_SCREEN_AND_LEDS,
        MAIN_SCREEN_AND_LEDS_PROTOCOL_V2OVER12C,
        MAIN_MATRIX_AND_LEDS_PROTOCOL_V2OVER12C,
        MATRIX,
        NEXTION,
        BOARD_STAND_ALONE_FAN
    }

    public enum FansController
    {
        FANS_NOFAN = 0x00,
        FANS_25KHZPWM = 0x01,
        /// <summary>
        /// Custom fan control sits apart from the sequential hardware codes.
        /// </summary>
        FANS_CUSTOM = 99,

        /// <summary>
        /// The firmware builder's fan controllers: their names are written as the FANS_CONTROLLER
        /// token of the generated firmware header.
        /// </summary>
        NONE,
        PWM,
    }

    public enum LedPostionRole
    {
        Led,
        Button,
        /// <summary>
        /// The firmware builder's layout roles: an unassigned position, and a command LED that can
        /// carry a default colour.
        /// </summary>
        None,
        Command
    }


    public enum MatrixLayout
    {
        /// <summary>
        /// Describes how matrix pixels are ordered in the device buffer.
        /// </summary>
        MATRIX_LEFTTORIGHT = 0,
        MATRIX_SERPENTINE = 1,
        MATRIX_REVERSESERPENTINE = 2,
    }

    public enum MatrixRotation
    {
        None = 0,
        /// <summary>
        /// Values are rotation angles in degrees.
        /// </summary>
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270
    }
}
