/*
 * An output filter that accepts every message for every connection.
 */
namespace WelmeRel.Online.Net.Http.Push
{
	public class NOPFilter : OutputFilter
	{
		public override bool Accept(PushConnection connection, IPushMessage message)
		{
			return true;
		}
	}
}
