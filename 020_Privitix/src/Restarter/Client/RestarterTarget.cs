namespace Privitix.Restarter.Client
{
    public enum RestarterTarget
    {
        /// <summary>
        /// What is restarted. Undefined is 0.
        /// </summary>
        Undefined=0x00,
        Computer=0x01,
        Service=0x02,
        Program=0x03,
        Restarter=0x04
    }
}
