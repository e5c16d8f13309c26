using System;
using System.Text;
using System.Xml;
using Privitix.Geo;
using Privitix.Nmea;
using Xunit;

namespace Privitix.Tests
{
	public class NmeaParserTests
	{
		/// <summary>A GPS RMC sentence read from a device stream becomes a valid track point.</summary>
		[Fact]
		public void RmcSentenceFromTheStreamBecomesAPosition()
		{
			Parser parser = new Parser();
			parser.Write("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A\r\n");
			Sentence sentence = parser.NextSentence();

			Assert.True(RMC.IsRMC(sentence));
			RMC rmc = new RMC(sentence);
			Assert.True(rmc.Valid);
			Assert.Equal(48.1173, rmc.Position.Latitude, 4);
			Assert.Equal(11.516667, rmc.Position.Longitude, 4);
			Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19), rmc.UTC);
		}

		/// <summary>A track point with a position but no velocity is written as XML with its time stamp.</summary>
		[Fact]
		public void TrackPointWithoutVelocityIsWrittenAsXml()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb))
			{
				new TrackPoint(new Position(11.5, 48.1, 0), null, new DateTime(1994, 3, 23, 12, 35, 19)).WriteXml(writer);
			}
			Assert.Contains("<TimeStamp>1994-03-23 12:35:19Z</TimeStamp></TrackPoint>", sb.ToString());
		}

		private class TwoEndPatternParser : Parser
		{
			public TwoEndPatternParser() : base(new string[] { "$" }, new string[] { "#", "\r\n" })
			{
				ChecksumMandatory = false;
			}
		}

		/// <summary>With two end patterns a sentence ends at the one that comes first, so two sentences are read apart.</summary>
		[Fact]
		public void EarliestEndPatternEndsTheSentence()
		{
			Parser parser = new TwoEndPatternParser();
			parser.Write("$A,1\r\n$B,2#");
			Assert.Equal("$A,1\r\n", parser.NextSentence().ToString());
			Assert.Equal("$B,2#", parser.NextSentence().ToString());
		}
	}
}
