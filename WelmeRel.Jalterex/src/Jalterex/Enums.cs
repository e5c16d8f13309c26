namespace WelmeRel.Jalterex
{
    /// <summary>
    /// Property Namespaces for J1939 units
    /// </summary>
    public enum PropertyNamespace
    {
        Default,
        OBDII,
        FM5300_LVCAN200,
        AT1200,
        FM5300_KLN200,
        FM5302
    }

    /// <summary>
    /// The direction of the TelBuilder, In is going from the gateway, Out is comming back from the Terminal 
    /// </summary>
    public enum TelBuilderDirection
    {
        /// <summary>
        /// Values are the byte passed to TelBuilder, not ordinals. Out is used for tunnelled Garmin
        /// data and Command for wrapped GPRS commands, so changing a value changes the bytes sent.
        /// </summary>
        In = 0x08,
        Out = 0x07,
        Command = 0x05,
        Result = 0x06
    }

    /// <summary>
    /// Members are compared with the codec byte read from packets, so the numeric values must match
    /// the bytes on the wire.
    /// </summary>
    public enum TelCodec
    {
        Undefined = 0x00,
        Avl = 0x01,
        Barcode = 0x02,
        Rfid = 0x03,
        SmsAvl = 0x04,
        Vlantana = 0x05,
        IButton = 0x06,
        Codec7 = 0x07,
        Codec8 = 0x08,
        Codec10 = 0x0A,
        Codec12 = 0x0C,
        Configuration = 0xFF,
        Sap89 = 0x89
    }

    /// <summary>
    /// Type byte of a codec 12 packet (see TelPacketCodec12 and TelBuilder)
    /// </summary>
    public enum TelCodec12Type
    {
        ExecCommand_GPRS = 0x05,
        ExecCommand_RS232 = 0x06,
        GarminSendCommand = 0x07,
        GarminRawData = 0x08,
        GarminCommandResponse = 0x09,
        DDD = 0x11
    }
}
