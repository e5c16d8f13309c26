using System;
using System.Globalization;
using System.Text;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Convert an ASCII Enfora message to readable status
	/// </summary>
	public class EnforaStatusAscii : EnforaStatus
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaStatusAscii(byte[] arrData) : base(arrData)
		{
		}

		/// <summary>
		/// Header: bytes 0 and 1 hold the big-endian API number and byte 2 the command type. More
		/// than 3 bytes are required.
		/// </summary>
		public static bool IsStatusAscii(byte[] arrData)
		{
			bool bReturn = false;
			if (arrData != null && arrData.Length > 3)
			{
				ApiNumber api = (ApiNumber)EnforaParser.ParseInt16(arrData, 0x0);
				CommandType ct = (CommandType)arrData[0x2];
				if (ct == CommandType.CommandStatus && api == ApiNumber.StatusAscii)
					bReturn = true;
			}
			// Do the double check!
			return bReturn;
		}
		#region Protected implementation
		protected override void Parse(byte[] arrData)
		{
			try
			{
				// Parse base class data
				base.Parse(arrData);

                // HACK: Hack for missinterpreted data
                if (arrData[37] == 0x20)
                    arrData[37] = 0x30;
                // Space bytes at offsets 37 and 40 become ASCII '0' in the caller's array. A
                // shorter message throws here and is rewrapped as a FormatException.
                if (arrData[40] == 0x20)
                    arrData[40] = 0x30;

			    double dblTemp = 0.0;
				int iGpio = 0;
				// Text after the 4-byte header, with trailing NULs dropped. Runs of spaces give
				// empty tokens, which are skipped without advancing the position.
				string strToSplit = Encoding.ASCII.GetString(arrData, 4, arrData.Length-4).TrimEnd('\0');
				string[] arrStrIn = strToSplit.Split(' ');
				int iSplit = 0;
				bool bGotRmc = false;
				GPParser parser = new GPParser();

                foreach (string strIn in arrStrIn)
                {
                    if (string.IsNullOrEmpty(strIn))
                        continue;

                    // Before the RMC sentence, tokens are read by position: 0 a number, 1 the
                    // modem id, 2 hex GPIO, 3 and 4 ADC millivolts, 5 the event number. Every
                    // token is also fed to the NMEA parser.
                    if (!bGotRmc)
                    {
				        if (iSplit == 0)
				        {
					        if (double.TryParse(strIn, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblTemp))
					        {
						        // Battery Voltage
						        AddStatus("UserSpecifiedNumber", dblTemp);
					        }
				        }
				        else if(iSplit == 1)
				        {
					        SetModemID(strIn);
				        }
				        else if(iSplit == 2 && strIn.Length >= 5)
				        {
					        // GPIO
							// First 5 chars, ignore first char, Bit 7 "FFFFF" (Hex) = 111111 = IO10 IO9 IO8 IO7 IO6 (11-> OFF)
							// The 2 next pair "01" = 0000 0001 => IO5 IO4 IO3 IO2 IO1 (Enfora Documentation Switch Status Indicator AT Command) => 00->ON
							// Only last 2 chars, "00/01" = 0000 0000/0000 0001 = IO8 IO7 IO6 IO5 IO4 IO3 IO2 IO1
                            
                            // HACK: Ugly hack
                            if (int.TryParse(strIn.Substring(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iGpio))
							{
                                // The hex digits come from the fourth character on, e.g. "FFF01"
                                // gives 0x01. With FlipGPIO bit 0 is GPIO8 and Ignition; otherwise
                                // Ignition follows bit 7 together with GPIO8.
                                if (EnforaProtocol.FlipGPIO)
                                {
                                    AddStatus("Ignition", (iGpio & 1) != 0);
                                    AddStatus("GPIO8", (iGpio & 1) != 0);
                                    AddStatus("GPIO7", (iGpio & 2) != 0);
                                    AddStatus("GPIO6", (iGpio & 4) != 0);
                                    AddStatus("GPIO5", (iGpio & 8) != 0);
                                    AddStatus("GPIO4", (iGpio & 16) != 0);
                                    AddStatus("GPIO3", (iGpio & 32) != 0);
                                    AddStatus("GPIO2", (iGpio & 64) != 0);
                                    AddStatus("GPIO1", (iGpio & 128) != 0);
                                }
                                else
                                {
                                    AddStatus("GPIO1", (iGpio & 1) != 0);
                                    AddStatus("GPIO2", (iGpio & 2) != 0);
                                    AddStatus("GPIO3", (iGpio & 4) != 0);
                                    AddStatus("GPIO4", (iGpio & 8) != 0);
                                    AddStatus("GPIO5", (iGpio & 16) != 0);
                                    AddStatus("GPIO6", (iGpio & 32) != 0);
                                    AddStatus("GPIO7", (iGpio & 64) != 0);
                                    AddStatus("GPIO8", (iGpio & 128) != 0);
                                    AddStatus("Ignition", (iGpio & 128) != 0);
                                }
							}
							// Only first 2 chars, "FF/..1" 1111 1111/1000 = IO10 IO9 IO8 IO7 IO6 IO5 IO4 IO3 IO2 IO1
							if(int.TryParse(strIn.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iGpio))
							{
                                // From the first two hex characters, bit 6 is GPIO10 and bit 7 is
                                // GPIO9, so "FF" sets both.
                                AddStatus("GPIO10", !((iGpio & 64) == 0));
                                AddStatus("GPIO9", !((iGpio & 128) == 0));
							}
				        }
				        else if(iSplit == 3)
				        {
					        // ADC 1
					        if(double.TryParse(strIn, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblTemp))
					        {
						        // AD1, convert to voltage
						        AddStatus("AD1", dblTemp/1000);
					        }
				        }
				        else if(iSplit == 4)
				        {
					        // ADC 2
					        if(double.TryParse(strIn, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblTemp))
					        {
						        // AD2, convert to voltage
						        AddStatus("AD2", dblTemp/1000);
					        }
				        }
				        else if(iSplit == 5)
				        {
					        // Input event number
					        if(double.TryParse(strIn, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblTemp))
					        {
						        // Input event number
						        AddStatus("InputEventNumber", dblTemp);
					        }
				        }
				        // The position advances even when the token failed to parse.
				        iSplit++;

				        // Try to parse GP*RMC
				        parser.Write(strIn);
				        // A sentence is returned only once it is complete, so a later token may
				        // finish it.
				        Sentence s = parser.NextSentence();
				        if (s != null)
				        {
					        // Got GPRMC sentence, ready to create a trackpoint from it
					        if (RMC.IsRMC(s))
					        {
						        RMC rmc = new RMC(s);
						        SetTrackPoint(rmc.TrackPoint);
						        bGotRmc = true;
						        // After the RMC sentence the count restarts, and tail token 0 is
						        // stored as both BatteryLevel and Parameter1.
						        iSplit = 0;
					        }
				        }
				    }
				    else
				    {
				        // Rest is listening ports etc. Treat as general status
				        if (iSplit == 0 && double.TryParse(strIn, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblTemp))
				        {
					        // Battery Voltage
					        AddStatus("BatteryLevel", dblTemp);
					        AddStatus("Parameter1", dblTemp);
				        }
				        iSplit++;
				    }
                }
			}
			catch(FormatException)
			{
				// Rethrow
				throw;
			}
			catch(Exception ex)
			{
				// Any other failure, including an index past the end, surfaces as a
				// FormatException.
				throw new FormatException("Could not parse ModemID message", ex);
			}
		}
		#endregion

		#region public overloads
		public override string ToString()
		{
			return string.Format("ASCII {0}", TrackPoint);
		}
		#endregion
	}
}
