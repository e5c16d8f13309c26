namespace Privitix.Message.DAO
{
	/// <summary>
	/// Summary description for ProviderReaderDAOMSSQL.
	/// </summary>
	public class ProviderReaderDAOMSSQL : ProviderReaderDAOSQL
	{
		/// <summary>
		/// Only calls the base constructor.
		/// </summary>
		public ProviderReaderDAOMSSQL() : base()
		{
			// Empty
		}
	}
}
