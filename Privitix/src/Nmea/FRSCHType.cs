namespace Privitix.Nmea
{
    /// <summary>
    /// FRSCH messages are whitespace separated where each text contains first all the names of the messages following by
    /// a new line. Subsequent messages list the actual types. This is usually used for FRSCH messages.
    /// </summary>
    public enum FRSCHType
    {
        /// <summary>
        /// Undefined, arbitary scheme
        /// </summary>
        Unknown=-1,

        /// <summary>
        /// Names of all parameters
        /// </summary>
        ColumnNames=0,


        /// <summary>
        /// Types of all Parameters
        /// </summary>
        ColumnTypes=1
    };
}
