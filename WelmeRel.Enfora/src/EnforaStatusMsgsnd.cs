namespace WelmeRel.Enfora
{
	/// <summary>
	/// Not used
	/// </summary>
	public class EnforaStatusMsgsnd : EnforaStatus
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaStatusMsgsnd(byte[] arrData) : base(arrData)
		{
		}
	}
}
