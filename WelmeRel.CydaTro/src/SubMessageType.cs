namespace WelmeRel.CydaTro
{
    /// <summary>
    /// First byte of the data a slave client tunnels to the unit (Protocol.TunnelToDevice).
    /// </summary>
    public enum SubMessageType : byte
    {
        /// <summary>
        /// Garmin FMI packets, which begin with DLE (0x10): they go to the Garmin terminal behind
        /// the unit in an AT$SNDGA command over the TCP connection.
        /// </summary>
        TCP = 0x10
    }
}
