using System;
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Binary format protocol
	/// </summary>
	public class EnforaStatusBinary : EnforaStatus
	{
		#region private
		/// <summary>
		/// Field parsing waits until TrackPoint or Status is first read, so SetVariables must be
		/// called before then.
		/// </summary>
		private bool m_bParsed = false;
		private List<string> m_listVariables = null;
		#endregion

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaStatusBinary(byte []arrData) : base(arrData)
		{
		}

		/// <summary>
		/// Checks if this data might be status Binary
		/// </summary>
		/// <param name="arrData"></param>
		/// <returns></returns>
		public static bool IsStatusBinary(byte []arrData)
		{
			bool bReturn = false;
			if(arrData != null && arrData.Length > 3)
			{
				ApiNumber api = (ApiNumber)EnforaParser.ParseInt16(arrData, 0x0);
				CommandType ct = (CommandType)arrData[0x2];
				if(ct == CommandType.CommandStatus && api == ApiNumber.ReadGpsBinary)
					bReturn = true;
			}
			// Do the double check!
			return bReturn;
		}

		/// <summary>
		/// Setup variables
		/// </summary>
		/// <param name="listVariables"></param>
		public void SetVariables(List<string> listVariables)
		{
			m_listVariables = listVariables;
		}

		#region Overrides
		/// <summary>
		/// Override to setup variables before retrieving the TrackPoint
		/// </summary>
		public override TrackPoint TrackPoint
		{
			get
			{
				m_Parse();
				return base.TrackPoint;
			}
		}

		/// <summary>
		/// Override to setup variables before retrieving the state
		/// </summary>
		public override Dictionary<string, object> Status
		{
			get
			{
				m_Parse();
				return base.Status;
			}
		}
		#endregion

		#region Protected implementation
		protected override void Parse(byte[] arrData)
		{
			try
			{
				// Parse base class data
				base.Parse(arrData);

                // Modem ID
                string strModemID = EnforaParser.ParseModemID(arrData, 8, 22);
                // Modem id is 22 bytes at offset 8. It is null when a byte is not printable or the
                // range exceeds the data, and field offsets then shift back by 22.
                SetModemID(strModemID);
			}
			catch(FormatException)
			{
				// Rethrow
				throw;
			}
			catch(Exception ex)
			{
				throw new FormatException("Could not parse ModemID message", ex);
			}
		}

		/// <summary>
		/// Really parse
		/// </summary>
		private void m_Parse()
		{
			if(!m_bParsed)
			{
				try
				{
					// Fetch data and parse all fields that can be parsed
					byte []arrData = this.ToByteArray();
					// GPIO is always there
					int iGpioIndex = 30;
                    // ModemID was set in base constructor: remove it from calculation
                    if (ModemID == null)
                        iGpioIndex-=22;
					// Shared data
					AddStatus("UserSpecifiedNumber", (double)EnforaParser.ParseInt32(arrData, 4));
					// GPIO status
					bool bCanParseGpio = true;
					// Offsets assume the message holds only the configured fields. A field not in
					// the list is neither parsed nor skipped over.
					if(m_listVariables != null)
					{
						bCanParseGpio = false;
						for(int i=0; i<8; i++)
						{
							if(m_listVariables.Contains("GPIO"+(i+1)))
							{
								bCanParseGpio = true;
								break;
							}
						}
					}
					if(bCanParseGpio)
					{
						// GPIO occupies 2 bytes and its value is in the second, e.g. at offset 31
						// with a modem id, so AD1 starts at 32.
						int iGpio = arrData[iGpioIndex+1];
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
						iGpioIndex+=2;
					}
					// ADCs
					if(m_listVariables == null || m_listVariables.Contains("AD1"))
					{
						AddStatus("AD1", EnforaParser.ParseInt16(arrData, iGpioIndex)/1000.0);
						iGpioIndex+=2;
					}
					if(m_listVariables == null || m_listVariables.Contains("AD2"))
					{
						AddStatus("AD2", EnforaParser.ParseInt16(arrData, iGpioIndex)/1000.0);
						iGpioIndex+=2;
					}
					// Input event number
					if(m_listVariables == null || m_listVariables.Contains("InputEventNumber"))
					{
						AddStatus("InputEventNumber", (double)arrData[iGpioIndex]);
						iGpioIndex++;
					}
					
					// GPS Validity
					int iGpsValidityIndex = 0;
					// A configured Status field adds a one-byte validity flag after the date.
					if(m_listVariables == null || m_listVariables.Contains("Status"))
						iGpsValidityIndex = 1;

					// All other are GPS data (non-checking of GPS validity yet - UTC needed!)
					DateTime dtUTC = DateTime.MinValue;
					Double dblLat = 0;
					Double dblLon = 0;
					Double dblAlt = 0;
					Double dblVel = 0;
					Double dblCourse= 0;
					bool bValid = true;
					// Shorter data leaves a track point at zero position, with MinValue time and
					// marked valid.
					if(arrData.Length >= iGpioIndex+17)
					{
						// Time follows date(3), validity(0 or 1), latitude(3), longitude(4),
						// speed(2) and course(2), hence offset 14 or 15.
						dtUTC = EnforaParser.ParseBinaryDateTime(arrData, iGpioIndex, iGpioIndex + 14 + iGpsValidityIndex);
						iGpioIndex+=3;
						if(iGpsValidityIndex != 0)
						{
                            bValid = (arrData[iGpioIndex] != 0);
							iGpioIndex++;
						}
						dblLat = EnforaParser.ParseBinaryLatitude(arrData, iGpioIndex);
						iGpioIndex+=3;
						dblLon = EnforaParser.ParseBinaryLongitude(arrData, iGpioIndex);
						iGpioIndex+=4;
						// Speed and course are in tenths, e.g. 123 gives 12.3 knots.
						dblVel = EnforaParser.ParseInt16(arrData, iGpioIndex)/10.0;
						iGpioIndex+=2;
						dblCourse = EnforaParser.ParseInt16(arrData, iGpioIndex)/10.0;
						iGpioIndex+=2;
						//Unknown = 3 bytes, skip
						dblAlt = 0;
						// These 3 bytes are the time already read together with the date.
						iGpioIndex+=3;
					}
					// Set the trackpoint
					SetTrackPoint(new TrackPoint(new Position(dblLon, dblLat, dblAlt), new Velocity(dblVel, dblCourse, SpeedUnits.Knots), dtUTC, bValid));
	
					// Satelite count - don't know where to put this yet (dop)
					if(m_listVariables == null || m_listVariables.Contains("SatelliteCount"))
					{
						// Read after the GPS block. Data too short for it throws and is rewrapped
						// as a FormatException.
						AddStatus("SatelliteCount", (double)arrData[iGpioIndex]);
						iGpioIndex++;
					}
					// Set only on success, so a failing message throws again on every access.
					m_bParsed = true;
				}
				catch(FormatException)
				{
					// Rethrow
					throw;
				}
				catch(Exception ex)
				{
					throw new FormatException("Could not parse ModemID message", ex);
				}
			}
		}
		#endregion
		
		#region public overloads
		public override string ToString()
		{
			return string.Format("Binary {0}", ModemID);
		}
		#endregion
	}
}
