namespace WelmeRel.Concox
{
	/// <summary>
	/// GT02 heartbeat (protocol 0x1A): it only keeps the connection alive.
	/// </summary>
	public static class ConcoxGT02HeartBeat
	{
		public static bool IsHeartBeat(ConcoxGT02Package package)
		{
			return (package == null) ? false : 0x1A == package.ProtocolNumber;
		}
	}
}
