using Privitix;

namespace WelmeRel.Online.Command.DAO
{
	/// <summary>
	/// Summary description for GateCmdDAOMSSQL.
	/// </summary>
	public class GateCmdDAOMSSQL : GateCmdDAOSQL
	{
        /// <summary>
        /// Constructor.
        /// </summary>
		public GateCmdDAOMSSQL()
			: base()
		{
		}

    } // End of class.
} // End of namespace.
