using Privitix.DAO;
using Privitix.Serialization;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Device command properties used in Command Center
    /// </summary>
    [Serialize]
    public struct DeviceDefinitionCommandProperty
    {
        /// <summary>
        /// As a struct, a default instance leaves both fields null, so CommandName and Transports
        /// can be null.
        /// </summary>
        string m_strCommandName;
        string[] m_arrTransports;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="strCommandName">Name of Command</param>
        /// <param name="arrTransport">Transport that command supports</param>
        public DeviceDefinitionCommandProperty(string strCommandName, params string[] arrTransport)
        {
            this.m_strCommandName = strCommandName;
            // Stores the caller's array reference as given; the Transports getter returns that
            // same array, so later changes to it by either side are visible through this struct.
            this.m_arrTransports = arrTransport;
        }

        /// <summary>
        /// The command name
        /// </summary>
        [Serialize]
        public string CommandName
        {
            get
            {
                return this.m_strCommandName;
            }
        }

        /// <summary>
        /// The device's support transport
        /// </summary>
        [Serialize]
        public string[] Transports
        {
            get { return m_arrTransports; }
        }
    }
}
