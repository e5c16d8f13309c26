using Privitix;
using Privitix.Reflection;

namespace WelmeRel.Online.Command.DAO
{
	/// <summary>
	/// Summary description for GateCmdReaderDAOMySQL.
	/// </summary>
	public class GateCmdReaderDAOMySQL : GateCmdReaderDAOSQL
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public GateCmdReaderDAOMySQL()
			: base()
		{
		}

    } // End of class.
} // End of namespace.
