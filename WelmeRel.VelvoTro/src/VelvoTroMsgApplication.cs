using System;
using System.Globalization;
using Privitix.Geo;
using Privitix.Buffer;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroMsgApplication : VelvoTroMsg
	{
		public VelvoTroMsgApplication(byte[] arrMsg)
			: base(arrMsg)
		{
		}

		public static bool IsApplication(byte[] arrMsg)
		{
			//	Byte 0: Length Of Frame
			//	Byte 1: CommandType

			//CONSTANT VALUE APPLICATION = 49;
			return (arrMsg != null && arrMsg[1] == 49);
		}

		protected override void Parse(byte[] arrMsg)
		{
			try
			{
				//	Byte 4-5: SequenceNumber
				int iSeqNum = VelvoTroParser.ParseUShort(arrMsg, 4);

				//	Byte 6-7: Length Of Data

				//	Byte 8: Type Of HeaderAndData
				int nType = arrMsg[8];

				DateTime dUTC = DateTime.MinValue;
				double dlatitude = 0, dlongitude = 0, dAMSL = 0, dSpeed = 0, dHeading = 0;
				bool bValid = true;

				double dValue;

				int i, iBits;

				bool bHighSecReader = false;

				// Loop tlv fields
				int iIndex = 10;
				while (iIndex < arrMsg.Length - 1)
				{
					int iTag = arrMsg[iIndex++];

					iIndex++;

					byte[] arrBinary = VelvoTroParser.ParseBinaryField(arrMsg, iIndex);
					string sText = VelvoTroParser.ParseTextField(arrMsg, iIndex);

					if (nType == 201 && iTag == 1)
					{
						//	Byte 11 - 14: Long Device ID
						//	Byte 15: Battery Power State. Binary field
						//	Byte 16: Temperature Sensor State. Binary field
						//	Byte 17-18: Hardware Version
						//	Byte 19-20: Software Version
						//	Byte 21-22: Modem Type. Binary field (see NMM chapter 7.9.3.2)
						//	Byte 23-24: Reserved
						//	Byte 25-40: IMEI NO
						//	Byte 41-56: ICC ID
						//	Byte 57-58: CRC

					}
					else if (sText != null && ((nType == 201 && iTag == 2) || (nType == 10 && iTag == 4) || (nType == 33 && iTag == 7) || (nType == 203 && iTag == 33)))
					{
						//	Same as $GPRMC		//Recommended minimum specific GPS/Transit data
                        /*
						$GPRMC,hhmmss.ss,A,ddmm.mmm,a,dddmm.mmm,b,s.s,r.r,ddmmyy,m.m,A*cc<Carriage Return/Line Feed>
						Example :$GPRMC,,V,,,,,,,,,,N*53		//Recommended minimum specific GPS/Transit data
						Example :$GPRMC,144629,A,,,,,000.0,000.0,140705,000.0,E*4F
						Example :$GPRMC,144630,A,,,,,000.0,000.0,140705,000.0,E*4E
						Example :$GPRMC,144631,A,,,,,000.0,000.0,140705,000.0,E*4D
						Example :$GPRMC,144632,A,,,,,000.0,000.0,140705,000.0,E*4C
						Example :$GPRMC,144633,A,5548.9934,N,01449.3364,E,000.0,000.0,140705,000.0,E*43
						Example :$GPRMC,144634,A,5548.9932,N,01449.3366,E,000.0,000.0,140705,000.0,E*42
						Example :$GPRMC,144635,A,5548.9932,N,01449.3366,E,000.0,101.3,140705,000.0,E*4B
						where:
							RMC          Recommended minimum specific GPS/Transit data
							144635.999   UTC of position fix
							A            Data status (V=navigation receiver warning)
							5548.9932    Latitude (excluded)
							N            Latitude hemisphere (excluded)
							01449.3366   Longitude (excluded)
							E            Longitude hemisphere (excluded)
							101.3        Speed over ground (knots)
							000.0        Course over ground (degrees)
							140705       UTC date of position fix, ddmmyy format (if UTC time is not valid then date = 000000)
							000.0        Magnetic variation, degrees *52
							E            direction of magnetic variation *37
							4B           Checksum
						

						Special cases:
						Value 00000.0 indicates that SD write operation failed.
						Value 11111.1 indicates that permanent software error has occurred.
						Value 22222.2 indicates that GPS receiver do not have valid data.
                        */

						//	Start  Field             Format    Comments
						//	0	     NMEA header Tag  %s        $GPRMC
						//	x    	 delimiter        %c        ,
						//	10	   UTC time of fix	N/A       N/A
						//	X   	 delimiter	      %c	      ,
						//	35	   data status	    %c	      0x00 - Serial
						//		   0x00 - Serial Port		                  0x8000 - SD read
						//		   0x00000000 - GPS information is not   0x40 - GPS error
						//		   used for position				            0xFFFFFFFF - Permanent error
						//	X   	 delimiter	      %c	      ,
						//	40	   latitude (ddmm.mmmm)	%f	      0.0 to 90.0
						//	X   	 delimiter	      %c	      ,
						//	46	   N/S hemisphere	  %c	      "N" - North		  to
						//		                                   -90.0 to 0.0
						//	XX	 delimiter	      %c	      ,
						//		 (reserved)         N/A       N/A
						//	48	   longitude (dddmm.mmmm)	%f	0.0 to 180.0
						//	X   	 delimiter	      %c	      ,
						//	54	   E/W hemisphere	  %c	      "E" - East			 to
						//		                                   -180.0 to 0.0
						//	X   	 delimiter	      %c	      ,
						//	56	   reserved	        %f	      N/A
						//	X   	 delimiter	      %c	      ,
						//	60	   Speed	          %f	      (Knots)
						//	X	   delimiter       %c		    ,
						//	66	   Course Over Ground %f    (Degrees)
						//	X   	 delimiter	      %c	      ,
						//	72	   UTC date of fix	%s	      as DDMMYY, Format of date
						//		                                   must be 6 bytes long
						//	X	   delimiter       %c		    ,
						//	80	   Magnetic         %f		    (Degrees)
						//		   Variation
						//	X   	 delimiter	      %c	      ,
						//	86	   E/W of Magnetic	%c	      (E) - East
						//		   Variation	    		      (W) - West
						//	x    	delimiter	      %c	      ,
						//		 Mode Indicator	  %s
						//		 'A' Autonomous mode			    are not 'A' in agreement with the
						//		 'D' Differential                 .GPX and .NMEA-standard message.
						//		 'E' Dead Reckoning
						//		 'M' Manual Input
						//		 'S' Simulator
						//		 'N' Not valid

						Privitix.Nmea.Parser parser = new Privitix.Nmea.Parser();
						parser.Write(sText);
						Privitix.Nmea.RMC rmc = new Privitix.Nmea.RMC(parser.NextSentence());
						SetTrackPoint(rmc.TrackPoint);
					}
					else if (arrBinary != null && ((nType == 201 && iTag == 5) || (nType == 10 && iTag == 4) || (nType == 203 && iTag == 33) || (nType == 31 && iTag == 10) || (nType == 33 && iTag == 7)))
					{
						//	Position
						if (arrBinary[13] != 0xFF)
						{
							BitParser bitParser = new BitParser(arrBinary.Length, false, true);
							bitParser.WriteData(arrBinary, 0, arrBinary.Length);

							//div 600 000 degrees
							dlatitude = bitParser.ReadInt32() / 600000.0;

							dlongitude = bitParser.ReadInt32() / 600000.0;

							//Speed in 0.1knot increments, range 0 to 1638.2 knots
							dValue = bitParser.ReadIntX(16);
							dHeading = dValue / 10.0;

							//***
							//Fix time
							//***
							//Day, 5 LSB
							i = bitParser.ReadIntX(5);
							int year, month, day, hour, min, sec;

							//minute of day 11
							iBits = bitParser.ReadIntX(11);
							hour = iBits / 60;
							min = iBits % 60;

							//Year-2000  4
							year = bitParser.ReadIntX(4) + 2000;

							//Month 4
							month = bitParser.ReadIntX(4);

							//sec / 2 8
							sec = bitParser.ReadInt8() * 2;

							day = i;
							dUTC = new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);

							//Heading in 0.1° increments
							dValue = bitParser.ReadIntX(16);
							dSpeed = dValue / 10.0;
						}
					}
					else if ((nType == 201 && iTag == 47) || (nType == 203 && iTag == 20))
					{
						//	Pulse Event Data
						if (double.TryParse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							AddStatus("PulseCounter", dValue);
						}
					}
					else if ((nType == 201 && iTag == 22) || (nType == 203 && iTag == 10))
					{
						//	ADC Input Event Data
						if (double.TryParse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							AddStatus("A2D_Voltage", dValue / 40);
							AddStatus("A2D_Temperature", (dValue - 48) * 1.25);
						}
					}
					else if (nType == 201 && iTag == 46)
					{
						//	General Inputs
						int iInputOutput;
						if (int.TryParse(sText, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out iInputOutput))
						{
							for (i = 1; i <= 8; i++)
							{
								string sLabel = i <= 6 ? "Input" + i : "Output" + (i - 6);
								int j = iInputOutput & 3;
								if (j == 1) // 01bin -- state low
								{
									AddStatus(sLabel, false);
								}
								else if (j == 2) //10bin -- state high
								{
									AddStatus(sLabel, true);
								}
								iInputOutput = iInputOutput >> 2;
							}
						}
					}
					else if (nType == 10 && iTag == 7)
					{
						//	Alert Ind.Data
						if (sText == "1")
						{
							AddStatus("Vibration", true);
						}
						else if (sText == "2")
						{
							AddStatus("SOS", true);
						}
						else if (sText == "3")
						{
							AddStatus("AlarmLink", true);
						}
					}
					else if (iTag == 246)
					{
						//	Power Info Packet
						//  UPSP=<Unit Type>,<Using External Power ON|OFF>,<External Voltage mV>,<Battery Voltage mV>			
						string[] asVal = sText.Split(',');
						if (asVal.Length >= 1 && double.TryParse(asVal[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							// Decimal value e.g. 1.  FM4„FM4‰ Pro2 has value 11
							AddStatus("UnitType", dValue);
						}
						if (asVal.Length >= 2)
						{
							// values are 1 and 0. 1 means that the unit is running on battery
							AddStatus("UsingBattery", asVal[1] == "0");
						}
						if (asVal.Length >= 3 && double.TryParse(asVal[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							// Milivolts.  300mV => “3.0 volts” for FM4E
							AddStatus("ExternalVoltage", dValue / 100);
						}
						if (asVal.Length >= 4 && double.TryParse(asVal[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							// Batteri voltage supplied to the unit in millivolts
							AddStatus("BatteryVoltage", dValue / 100);
						}
					}
					else if (iTag == 247)
					{
						//	Unit ID Packet
						SetUnitID(sText);
                    }
					else if (iTag == 250)
					{
						//	Internal Temperature
						if (double.TryParse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
						{
							AddStatus("InternalTemp", 0.98d * dValue - 60);
						}
					}
					else if (iTag == 255)
					{
						//	Time Stamp
						if (dUTC == DateTime.MinValue)
						{
							int iUnix = Int32.Parse(sText);

							// 1970, 1, 1
							dUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
							dUTC = dUTC.AddSeconds(iUnix);
						}
					}
					else if (nType == 251)
					{
						AddStatus("LowBattery", true);
					}
					else if (nType == 203 && iTag == 2)
					{
						AddStatus("Input1", sText == "1");
					}
					else if (nType == 203 && iTag == 3)
					{
						AddStatus("Input2", sText == "1");
					}
					else if (nType == 203 && iTag == 4)
					{
						AddStatus("Input3", sText == "1");
					}
					else if (nType == 203 && iTag == 5)
					{
						AddStatus("Input4", sText == "1");
					}
					else if (nType == 203 && iTag == 6)
					{
						AddStatus("Input5", sText == "1");
					}
					else if (nType == 203 && iTag == 7)
					{
						AddStatus("Input6", sText == "1");
					}
					else if (nType == 203 && iTag == 13)
					{
						AddStatus("Output1", sText == "1");
					}
					else if (nType == 203 && iTag == 14)
					{
						AddStatus("Output2", sText == "1");
					}
					else if (nType == 31 && iTag == 2)
					{
						//	Status
						//High Sec Reader
						bHighSecReader = sText == "10";
					}
					else if (!bHighSecReader && nType == 31 && iTag == 6)
					{
						AddStatus("RFID_Attached", sText == "1");
						AddStatus("RFID_Detached", sText == "0");
					}
					else if (bHighSecReader && nType == 31 && iTag == 8)
					{
						//	TagCount= Read, ongoing event only append no indicator needed.
						//	Comment: Used to send a ongoing event messages. Only the filtered TagCount will 
						//	be available in TagList. <Count> is a hexadecimal number which is incremented 
						//	for each received message. General Interpretation:
						//	TagCount*<Count_high_4 bit><Count_low_4 bit> 
						//	-          5*0      F
						//	RP,RTAG=TagCount*05F
					}
					else if (!bHighSecReader && nType == 31 && iTag == 14)
					{
						AddStatus("RFID", sText);
					}
					else if (nType == 33 && iTag == 12)
					{
						AddStatus("SensorTemp1", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 14)
					{
						AddStatus("SensorTemp2", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 16)
					{
						AddStatus("SensorTemp3", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 18)
					{
						AddStatus("SensorTemp4", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 20)
					{
						AddStatus("SensorTemp5", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 22)
					{
						AddStatus("SensorTemp6", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 24)
					{
						AddStatus("SensorTemp7", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if (nType == 33 && iTag == 26)
					{
						AddStatus("SensorTemp8", double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) / 10.0);
					}
					else if ((nType == 201 && iTag == 35) || (nType == 228 && iTag == 10))
					{
						//	GSM MCC
						AddStatus("MCC", sText != null ? double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) : VelvoTroParser.ParseUShort(arrBinary, 0));
					}
					else if ((nType == 201 && iTag == 36) || (nType == 228 && iTag == 11))
					{
						//	GSM MNC
						AddStatus("MNC", sText != null ? double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) : VelvoTroParser.ParseUShort(arrBinary, 0));
					}
					else if ((nType == 201 && iTag == 37) || (nType == 228 && iTag == 12))
					{
						//	GSM LAC
						AddStatus("LAC", sText != null ? double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) : VelvoTroParser.ParseUShort(arrBinary, 0));
					}
					else if ((nType == 201 && iTag == 37) || (nType == 228 && iTag == 13))
					{
						//	GSM Cell ID
						AddStatus("CellID", sText != null ? double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) : VelvoTroParser.ParseUShort(arrBinary, 0));
					}
					else if ((nType == 201 && iTag == 38) || (nType == 228 && iTag == 14))
					{
						//	GSM Signal Level
						AddStatus("GsmSignalLevel", sText != null ? double.Parse(sText, NumberStyles.Float, NumberFormatInfo.InvariantInfo) : arrBinary[0]);
					}
					else if (nType == 201 && iTag == 19)
					{
						//	Error Report Field#
						//	[M]	DIGIT ( 2 )	2	Error number [0-99]
						//	[M]	SP CR LF		
					}
					else
					{
						AddStatus("Field" + iTag, sText);
					}


					iIndex += arrBinary != null ? arrBinary.Length + 1 + 3 : 0;
					iIndex += sText != null ? sText.Length + 1 : 0;
				}

				if (TrackPoint == null)
					SetTrackPoint(new TrackPoint(new Position(dlongitude, dlatitude, dAMSL), new Velocity(dHeading, dSpeed, SpeedUnits.Knots), dUTC, bValid));
			}
			catch (Exception ex)
			{
				throw new FormatException("Could not parse VelvoTro message", ex);
			}
		}
	}
}
