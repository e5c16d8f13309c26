/*
 * Exposes a public constructor over the base reader's protected one; query building is inherited
 * unchanged.
 */
namespace WelmeRel.Online.Net.DAO
{
	public class ListenerReaderDAOMSSQL : ListenerReaderDAOSQL
	{
		public ListenerReaderDAOMSSQL()
		{
		}
	}
}
