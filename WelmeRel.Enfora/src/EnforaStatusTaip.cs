namespace WelmeRel.Enfora
{
	/// <summary>
	/// Not used
	/// </summary>
	public class EnforaStatusTaip : EnforaStatus
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaStatusTaip(byte[] arrData) : base(arrData)
		{
		}
	}
}
