using System;

using Privitix.DAO;

namespace Privitix.Message.DAO
{
    /// <summary>
    /// Represents a MessageFieldReader Database Access Object that uses MySQL as storage provider
    /// </summary>
  
    public class MessageFieldReaderDAOMySQL : MessageFieldReaderDAOSQL
    {
        /// <summary>
        /// Inherits all behaviour from MessageFieldReaderDAOSQL; this class only names the MySQL
        /// provider variant.
        /// </summary>
        public MessageFieldReaderDAOMySQL()
        {
        }
    }
}
