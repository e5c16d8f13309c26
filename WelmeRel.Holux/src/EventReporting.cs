using System;
using Privitix.Nmea;

namespace WelmeRel.Holux
{
	/// <summary>
	/// Holux event reporting: a position with the event that made the tracker send it.
	/// </summary>
	public class EventReporting : HoluxBase
	{
		/// <summary>
		/// Throws an NmeaParserException if the sentence does not match the pattern of an
		/// EventReporting.
		/// </summary>
		public EventReporting(HoluxSentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// An event report has twelve fields: '$' and IMEI, event code, time, position, speed,
		/// heading, fix, satellites, battery, GSM level and model name.
		/// </summary>
		public static bool IsEventReporting(HoluxSentence sentence)
		{
			return sentence != null && sentence.FieldCount == 12;
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}
	}
}
