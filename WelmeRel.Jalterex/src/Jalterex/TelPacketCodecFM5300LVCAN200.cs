/*
 * Maps CAN bus property IDs onto numeric statuses after TelPacketCodec8 has parsed each property.
 * Two ID sets, 141–149 and 211–218, feed the same CAN200_ status names. IDs 146, 148 and 214 are
 * deliberately skipped.
 */
namespace WelmeRel.Jalterex
{
	using WelmeRel.Jalterex;

	public class TelPacketCodecFM5300LVCAN200 : TelPacketCodec8
	{
		public TelPacketCodecFM5300LVCAN200()
		{
		}

		protected override void ParsePropertyID(int iPropertyID, int iData, int iLength, uint uiData)
		{
			base.ParsePropertyID (iPropertyID, iData, iLength, uiData);

			switch (iPropertyID)
			{
				case 141:
                    // Dividing by 3.6 turns km/h into m/s, so 90 gives 25.0, and the double
                    // divisor keeps the fraction. The other values pass through unscaled as
                    // doubles.
                    AddStatus("CAN200_VehicleSpeed", (iData / 3.6));
					break;
				case 142:
					AddStatus("CAN200_AccPedalPosition", (double)iData);
					break;
				case 143:
					AddStatus("CAN200_TotalFuelUsed", (double)iData);
					break;
				case 144:
					AddStatus("CAN200_FuelLevel", (double)iData);
					break;
				case 145:
					AddStatus("CAN200_EngineRPM", (double)iData);
					break;
				case 146:
					// ignore. CAN0 200 BUS Status
					break;
				case 147:
					AddStatus("CAN200_VehicleDistance", (double)iData);
					break;
				case 148:
					// ignore. CAN0 200 actual work status
					break;
				case 149:
					AddStatus("CAN200_FuelLevelPerCent", (double)iData);
					break;
				// This second ID set repeats the mapping under different numbers but the same
				// keys, with speed scaled the same way.
				case 211:
					AddStatus("CAN200_VehicleSpeed", (iData / 3.6));
					break;
				case 212:
					AddStatus("CAN200_AccPedalPosition", (double)iData);
					break;
				case 213:
					AddStatus("CAN200_TotalFuelUsed", (double)iData);
					break;
				case 214:
					// ignore. CAN0 250 actual work status
					break;
				case 215:
					AddStatus("CAN200_FuelLevel", (double)iData);
					break;
				case 216:
					AddStatus("CAN200_EngineRPM", (double)iData);
					break;
				case 217:
					AddStatus("CAN200_VehicleDistance", (double)iData);
					break;
				case 218:
					AddStatus("CAN200_FuelLevelPerCent", (double)iData);
					break;
			}
		}
	}
}
