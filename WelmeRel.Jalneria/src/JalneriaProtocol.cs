using WelmeRel.Online.Net;

namespace WelmeRel.Jalneria
{
	public abstract class JalneriaProtocol : Protocol
	{
		public JalneriaProtocol(NmeaConnection conn) : base(conn)
		{
		}

		/// <summary>
		/// This ID is shared by every Jalneria protocol subclass.
		/// </summary>
		public override string StringID
		{
			get { return "Jalneria"; }
		}
	}
}
