using Privitix;
using Privitix.Reflection;

namespace WelmeRel.Online.Command.DAO
{
	/// <summary>
	/// Summary description for GateCmdReaderDAOMSSQL.
	/// </summary>
	public class GateCmdReaderDAOMSSQL : GateCmdReaderDAOSQL
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public GateCmdReaderDAOMSSQL()
			: base()
		{
		}

    } // End of class.
} // End of namespace.
