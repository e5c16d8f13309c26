using System;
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
	}
}
