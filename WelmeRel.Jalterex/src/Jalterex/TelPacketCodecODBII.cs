/*
 * A codec variant with no IDs of its own, so every property is parsed only by TelPacketCodec8.
 */
namespace WelmeRel.Jalterex
{
	using WelmeRel.Jalterex;

	public class TelPacketCodecODBII : TelPacketCodec8
	{
		public TelPacketCodecODBII()
		{
		}

		protected override void ParsePropertyID(int iPropertyID, int iData, int iLength, uint uiData)
		{
			base.ParsePropertyID (iPropertyID, iData, iLength, uiData);
		}
	}
}
