namespace WelmeRel.Online.Link.DAO
{
	/// <summary>
	/// MSSQL variant of the rule chain DAO.
	/// </summary>
	public class RuleChainDAOMSSQL : RuleChainDAOSQL
	{
		public RuleChainDAOMSSQL()
		{
		}
	}
}
