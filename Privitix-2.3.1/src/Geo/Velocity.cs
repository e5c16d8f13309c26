namespace Privitix.Geo
{
	using System;
	using Privitix.Serialization;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;

	public class SpeedUnits
	{
		public static readonly double Knots			= 1.943844492;

		public static readonly double Kph			= 3.6;

		public static readonly double Mph			= 2.236936292;

		public static readonly double MetersPerSecond= 1.0;
	}

	[Serialize(Name="vel")]
	public class Velocity : IXmlSerializable
	{
		/// <summary>Computes the absolute difference between two headings in the range 0 - 180.
		/// If one heading is 370 and the other 20 the answer is 10.</summary>
		/// <param name="dblHeadingOne">Heading in the range 0 - 359.999</param>
		/// <param name="dblHeadingTwo">Heading within 0 - 359.999</param>
		/// <returns>Absolute difference within 0 - 180</returns>
		public static double HeadingDiff(double dblHeadingOne, double dblHeadingTwo)
		{
			double dblRet = (dblHeadingOne - dblHeadingTwo);

			if(dblRet < 0.0)
			{
				dblRet = -dblRet;
			}

			if(dblRet < 0.0 || dblRet > 360.0)
			{
				int iRev = (int)(dblRet / 360.0);
				dblRet -= (iRev * 360.0);
			}

			if(dblRet > 180)
			{
				dblRet = 360 - dblRet;
			}

			return dblRet;
		}

		private double											m_dblGroundSpeed= 0.0;
		private double											m_dblUint		= 0.0;
		private double											m_dblHeading	= 0.0;

		/// <summary>Constructor</summary>
		/// <param name="dblGroundSpeed">Ground speed in Meters Per Second</param>
		/// <param name="dblHeading">Heading in degrees</param>
		public Velocity(double dblGroundSpeed, double dblHeading)
		{
			m_dblGroundSpeed = dblGroundSpeed;
			m_dblHeading = dblHeading;
			m_dblUint = 1.0;
		}

		/// <summary>Constructor</summary>
		/// <param name="dblGroundSpeed">Ground Speed in ceratin unit</param>
		/// <param name="dblHeading">Heading</param>
		/// <param name="dblUnit">Unit can be <see cref="SpeedUnits"/>.</param>
		public Velocity(double dblGroundSpeed, double dblHeading, double dblUnit) : this (dblGroundSpeed, dblHeading)
		{
			m_dblUint = dblUnit;
		}

		[Serialize(Name="speed", numDecimals=2)]
		public double GroundSpeed
		{
			get { return m_dblGroundSpeed / m_dblUint; }
		}

		public double GroundSpeedWithUnit(double dblUnit)
		{
			return m_dblGroundSpeed/m_dblUint*dblUnit;
		}

		[Serialize(Name="heading", numDecimals=1)]
		public double Heading
		{
			get { return m_dblHeading; }
		}

		public override bool Equals(object obj)
		{
			bool bRet = false;

			if(obj == null)
			{
			}
			else if(obj.GetType() == typeof(Velocity))
			{
				Velocity c = (Velocity)obj;

				bRet =	Heading == c.Heading &&
					GroundSpeed == c.GroundSpeed;
			}
			else
			{
			}

			return bRet;
		}

		public override int GetHashCode()
		{
			return Heading.GetHashCode() ^ GroundSpeed.GetHashCode();
		}

		public override string ToString()
		{
			return GroundSpeed + ", " + Heading;
		}
		/// <summary>
		/// <see cref="IXmlSerializable.WriteXml"/>>
		/// </summary>
		/// <param name="writer"></param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Velocity");
			writer.WriteStartElement("Heading");
			writer.WriteValue(Heading);
			writer.WriteEndElement();
			writer.WriteStartElement("GroundSpeed");
			writer.WriteValue(GroundSpeed);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		/// <summary>
		/// <see cref="IXmlSerializable.ReadXml"/>>
		/// </summary>
		/// <param name="reader"></param>
		public void ReadXml(XmlReader reader)
		{
			throw new Exception( "ReadXml is not implemented." );
		}

		/// <summary>
		/// <see cref="IXmlSerializable.GetSchema"/>>
		/// </summary>
		/// <returns></returns>
		public XmlSchema GetSchema()
		{
			return null;
		}
	}
}
