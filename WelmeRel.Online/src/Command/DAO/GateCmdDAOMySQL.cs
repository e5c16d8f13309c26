using Privitix;

namespace WelmeRel.Online.Command.DAO
{
	/// <summary>
	/// Summary description for GateCmdDAOMySQL.
	/// </summary>
	public class GateCmdDAOMySQL : GateCmdDAOSQL
	{
        /// <summary>
        /// Constructor.
        /// </summary>
		public GateCmdDAOMySQL()
			: base()
		{
		}

    } // End of class.
} // End of namespace.
