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
        Restarter=0x04,
        /// <summary>
        /// Other names the callers use: the restarter service 026 names the restarter itself
        /// SERVICE_MANAGER, the computer SYSTEM and a customer program CUSTOMER; WinService is a
        /// Windows service.
        /// </summary>
        SERVICE_MANAGER=Restarter,
        SYSTEM=Computer,
        SERVICE=Service,
        CUSTOMER=Program,
        WinService=Service
    }
}
