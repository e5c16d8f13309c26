namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A text report without the "$$" frame (see BelroVel3Parser): the same "|" fields as BelroVelReport, field
	/// 0 being the IMEI alone.
	/// </summary>
	public class BelroVel3Sentence : BelroVelSentence
	{
		public BelroVel3Sentence(byte[] arrData)
			: base(arrData)
		{
		}
	}
}
