/*
 * Adds handling for one device's geozone flags on top of TelPacketCodec8 property parsing.
 * Property IDs 157 through 166 each become a boolean status, Geozone01 through Geozone10, after
 * the base parser has seen the same property. Any other ID gets no extra handling here.
 */
namespace WelmeRel.Jalterex
{
	using WelmeRel.Jalterex;

	public class TelPacketCodecAT1200 : TelPacketCodec8
	{
		public TelPacketCodecAT1200()
		{
		}

		protected override void ParsePropertyID(int iPropertyID, int iData, int iLength, uint uiData)
		{
			// Calling the base first keeps whatever TelPacketCodec8 does for every ID, and the
			// switch below only adds statuses.
			base.ParsePropertyID (iPropertyID, iData, iLength, uiData);

			switch (iPropertyID)
			{
				case 157:
					// A zone flag is true only when the value is exactly 1, so 0, 2 or any other
					// value gives false.
					AddStatus("Geozone01", (iData == 1));
					break;
				case 158:
					AddStatus("Geozone02", (iData == 1));
					break;
                case 159:
                    AddStatus("Geozone03", (iData == 1));
					break;
                case 160:
                    AddStatus("Geozone04", (iData == 1));
					break;
                case 161:
                    AddStatus("Geozone05", (iData == 1));
					break;
                case 162:
                    AddStatus("Geozone06", (iData == 1));
                    break;
                case 163:
                    AddStatus("Geozone07", (iData == 1));
                    break;
                case 164:
                    AddStatus("Geozone08", (iData == 1));
                    break;
                case 165:
                    AddStatus("Geozone09", (iData == 1));
                    break;
                case 166:
                    AddStatus("Geozone10", (iData == 1));
					break;
			}
		}
	}
}
