namespace Privitix.Restarter.Client
{
    public enum RestarterStatus
    {
        /// <summary>
        /// Status reply. Undefined is 0.
        /// </summary>
        Undefined=0x00,
        OK=0x01,
        Error=0x02,
        NotSupported=0x03,
        /// <summary>
        /// Other names the callers use; the restarter service 026 answers FAIL and
        /// UNKNOWN_COMMAND.
        /// </summary>
        Ok=OK,
        FAIL=Error,
        UNKNOWN_COMMAND=NotSupported
    }
}
