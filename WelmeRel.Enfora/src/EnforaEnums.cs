namespace WelmeRel.Enfora
{
    using WelmeRel.Online.Directory;

    /// <summary>
    /// Several names share a value: 0x05 is both ReadGpsBinary and StatusBinary, and 0x0A is
    /// WriteAck, StatusWakeup and ModemID, so casting a number gives one name for all its aliases.
    /// </summary>
    public enum ApiNumber
    {
	    ReadGpsBinary       = 0x05,   // Get binary GPS data
	    WriteAck            = 0x0a,   // Ack for write request
	    WritePassword       = 0x0b,   // Write new encryption password
	    StatusAscii         = 0x04,   // GPS position in ascii format
	    StatusBinary        = 0x05,   // GPS position in binary format
	    StatusTaip          = 0x07,   // GPS position in taip format (ASCII)
	    StatusMsgsnd        = 0x08,   // MDM msgsnd status. (ASCII message)
	    StatusWakeup        = 0x0A,   // WakeUp Status Message
        // Device info keys
        ModemID             = 0x0A,   // Modem Identifier
    }

    /// <summary>
    /// The value is read from byte 2 of a message.
    /// </summary>
    public enum CommandType
    {
	    CommandRead		= 0x00,	    // Read data command
	    CommandWrite	= 0x01,	    // Write data command
	    CommandStatus	= 0x02,	    // Status info
	    CommandError	= 0x03,	    // Error incl NAK
	    CommandAT		= 0x04,	    // Indentifies the beginning of an Hayes modem command
	    CommandResponse	= 0x05,	    // Hayes command response
	    CommandModemID	= 0x08	    // Modem identification
    }
}
