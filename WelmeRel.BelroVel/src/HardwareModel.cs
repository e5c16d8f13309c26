namespace WelmeRel.BelroVel
{
	/// <summary>
	/// Hardware type of a unit that sends the binary TZ protocol (bytes 6-7 of a packet, see BelroVel4Parser).
	/// </summary>
	public enum HardwareModel
	{
		Unknown = 0x0000,
		AVL05_3G = 0x0503,
		AVL19 = 0x0019
	}
}
