namespace WelmeRel.Enfora
{
	/// <summary>
	/// Abstract with functions that are supported by all api status messages
	/// </summary>
	public abstract class EnforaStatus : EnforaMessage
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		protected EnforaStatus(byte[] arrData) : base(arrData)
		{
		}
	}
}
