using Privitix.DAO;
using System;
namespace Privitix.Message.DAO
{
    /// <summary>
    /// Represents a MessageFieldReader Database Access Object that uses MS SQL as storage provider
    /// </summary>
    public class MessageFieldReaderDAOMSSQL : MessageFieldReaderDAOSQL
    {
        /// <summary>
        /// Inherits all behaviour from MessageFieldReaderDAOSQL; this class only names the MS SQL
        /// provider variant.
        /// </summary>
        public MessageFieldReaderDAOMSSQL()
        {
        }
    }
}
