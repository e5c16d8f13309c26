namespace Privitix.Message.DAO
{
	/// <summary>
	/// Only calls the base constructor.
	/// </summary>
	public class ProviderMessageReaderDAOMSSQL : ProviderMessageReaderDAO
	{		
		public ProviderMessageReaderDAOMSSQL() : base()
		{
		} // end constructor
	} // end class
} // end namespace
