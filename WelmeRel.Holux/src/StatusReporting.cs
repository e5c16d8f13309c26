using System;
using Privitix.Nmea;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Holux status reporting.
	/// </summary>
	public class StatusReporting : HoluxBase
	{
		/// <summary>
		/// Constructor
		/// Throws an NmeaParserException if the specified sentence does not match the pattern
		/// of an StatusReporting.
		/// </summary>
		/// <param name="sentence"></param>
		public StatusReporting(HoluxSentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// Tries to determine is the specified sentence is an StatusReporting.
		/// </summary>
		/// <param name="sentence">The sentence to parse.</param>
		/// <returns><b>Returns</b> a Boolean value indicating whether the sentence is an StatusReporting sentence.</returns>
		public static bool IsStatusReporting(HoluxSentence sentence)
		{
			// The only test is a field count of exactly three. Null or any other count gives
			// false. HoluxProtocol checks for event reports first, so an event match wins.
			bool bStatusReporting = false;

			if (sentence != null)
			{
				if (sentence.FieldCount == 3)
				{
					bStatusReporting = true;
				}
			}

			return bStatusReporting;
		}

        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }
}
