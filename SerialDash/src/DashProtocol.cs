namespace SerialDash
{
    /// <summary>
    /// Several commands share one byte value: 'R' is used by four constants, 'C' by three, and 'L'
    /// and 'S' by two each. A byte therefore cannot be mapped back to a single constant by its
    /// value. A switch over these constants cannot list two that share a value, because C# rejects
    /// duplicate case labels.
    /// </summary>
    public static class DashProtocol
    {
        /// <summary>
        /// Models list
        /// </summary>
        public const char MODEL_A = 'a';
        public const char MODEL_B = 'b';
        public const char MODEL_C = 'c';
        public const char MODEL_D = 'd';
        /// <summary>
        /// No constant uses 'e'; the letters go straight from 'd' to 'f'.
        /// </summary>
        public const char MODEL_F = 'f';
        public const char MODEL_G = 'g';
        public const char MODEL_H = 'h';
        public const char MODEL_I = 'i';
        /// <summary>
        /// This is not a model letter. It sits one letter past MODEL_I, so a check below it accepts
        /// every letter from 'a' to 'i', including the unlisted 'e'.
        /// </summary>
        public const char MODEL_LastModel = 'j';

        public const int AutoAcqTrigger = 0x10;

        /// <summary>
        /// Protocol header
        /// </summary>
        public const byte PROTOCOL_COMMAND_HEADER = 0x03;
        
        public const byte PROTOCOL_COMMAND_ACQ = 0x41;

        /// <summary>
        /// Returns the number of additional buttons
        /// </summary>
        public const byte PROTOCOL_COMMAND_ADDITIONALBUTTONSCOUNT = 0x4A;

        /// <summary>
        /// Read expanded features supported by the dashboard 
        /// </summary>
        public const byte PROTOCOL_COMMAND_EXPANDED = 0x58;

        /// <summary>
        /// [Protocol A] Formatted boost
        /// </summary>
        public const byte PROTOCOL_COMMAND_BOOST = 0x55;

        /// <summary>
        /// Returns the buttons values. bit wise value
        /// </summary>
        public const byte PROTOCOL_COMMAND_GETBUTTONS = 0x43;

        /// <summary>
        /// Returns the device name in 20 bytes array. Missing bytes are returned as space chars.
        /// </summary>
        public const byte PROTOCOL_COMMAND_GETDEVICENAME = 0x4E;

        /// <summary>
        /// Returns the unique ID of this dashboard serial number, 20 bytes
        /// </summary>
        public const byte PROTOCOL_COMMAND_GETUNIQUEID = 0x49;

        /// <summary>
        /// Read features bit wise
        /// </summary>
        public const byte PROTOCOL_COMMAND_GETFEATURES = 0x30;

        /// <summary>
        /// Hello. Test connection, no return
        /// </summary>
        public const byte PROTOCOL_COMMAND_HELLO = 0x31;

        /// <summary>
        /// Returns the number of modules connected
        /// </summary>
        public const byte PROTOCOL_COMMAND_MODULECOUNT = 0x32;

        /// <summary>
        /// Header for Motors commands 
        /// </summary>
        public const byte PROTOCOL_COMMAND_MOTORS = (byte)'V';

        /// <summary>
        /// Read the numer of motors available
        /// </summary>
        public const byte PROTOCOL_COMMAND_MOTORS_COUNT = (byte)'C';

        /// <summary>
        /// Send the motors pulse data in 7-bytes chunks per motor
        /// </summary>
        public const byte PROTOCOL_COMMAND_MOTORS_SENDDATA = (byte)'S';

        /// <summary>
        /// Nokia LCD: base command to manage Nokia LCD.
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD = (byte)'K';

        /// <summary>
        /// Nokia LCD: ClearAll: joker for all screens
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_CLEAR = (byte)'C';

        /// <summary>
        /// Nokia LCD: returns the number of Nokia LCD
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_COUNT = (byte)'N';

        /// <summary>
        /// Nokia LCD: returns the number of OLED screens connected. It can be less than PROTOCOL_COMMAND_NOKIALCD_COUNT
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_COUNTOLED = (byte)'O';

        /// <summary>
        /// Nokia LCD: Display: joker for all screens
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_DISPLAY = (byte)'D';

        /// <summary>
        /// Nokia LCD: draw line
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_DRAW_LINE = (byte)'L';

        /// <summary>
        /// Nokia LCD: draw tick line
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_DRAW_TICK_LINE = (byte)'T';

        /// <summary>
        /// Nokia LCD: Clear rectangle
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_FILL_RECTANGLE = (byte)'F';

        /// <summary>
        /// Nokia LCD (X,Y,text) + 0. Base command. Send Nokia LCD commmand before print commands.
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_PRINT = (byte)'P';

        /// <summary>
        /// Nokia LCD: terminator command for printing. Send after text, before the end of datagram
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_PRINT_TERMINATOR = 0;

        /// <summary>
        /// Nokia LCD: define a rectangle
        /// </summary>
        public const byte PROTOCOL_COMMAND_NOKIALCD_RECTANGLE = (byte)'R';

        /// <summary>
        /// Returns the number of RGB leds supported by the dashboard 
        /// </summary>
        public const byte PROTOCOL_COMMAND_RGBLEDCOUNT = 0x34;

        /// <summary>
        /// Read the number of rotary encoders available
        /// </summary>
        public const byte PROTOCOL_COMMAND_ROTARYENCODER = (byte)'R';

        /// <summary>
        /// Force encoders counts
        /// </summary>
        public const byte PROTOCOL_COMMAND_ROTARYENCODER_COUNT = (byte)'C';

        /// <summary>
        /// Read the rotary encoders values
        /// </summary>
        public const byte PROTOCOL_COMMAND_ROTARYENCODER_READ = (byte)'R';

        /// <summary>
        /// Show the gear, boost level, and other info on built-in 7-segments display
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDDISPLAY = 0x33;

        /// <summary>
        /// base command for the graphical LCD
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDLCD = (byte)'L';

        /// <summary>
        /// Sets the 8x8 led matrix gears
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDLEDMATRIX = (byte)'M';

        /// <summary>
        /// Base command for n LED matrix RGB, used before setting the RGB matrix color for each led of the matrix
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDMATRIXRGB = (byte)'R';

        /// <summary>
        /// Send RGB formatted
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDRGB = 0x36;

        /// <summary>
        /// Send a custom GLCD command
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDSIMPLEDISPLAY = (byte)'S';

        /// <summary>
        /// Send text to the 7-segments built-in display
        /// </summary>
        public const byte PROTOCOL_COMMAND_SENDTEXT = 0x35;

        /// <summary>
        /// Base command for the H firmware on the arduino uno, force the dashboard arduino to use a specific
        /// serial baud rate
        /// </summary>
        public const byte PROTOCOL_COMMAND_SETBAUDRATE = 0x38;

        /// <summary>
        /// Returns the number of simple modules connected
        /// </summary>
        public const byte PROTOCOL_COMMAND_SIMPLEMODULECOUNT = 0x42;


        /// <summary>
        /// Send tachometer informations
        /// </summary>
        public const byte PROTOCOL_COMMAND_TACHIMETER = 0x54;

        /// <summary>
        /// general purpose command for communicating with external devices/services (ie. arduino bridge protocol). Almost obsolete now
        /// </summary>
        public const byte PROTOCOL_COMMAND_USERPROTOCOL = 0x50;
    }
}
