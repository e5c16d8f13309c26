using System;
using Privitix.Nmea;

namespace WelmeRel.ATrack
{
	/// <summary>
	/// Summary description for ATrackAT.
	/// </summary>
	public class ATrackAT :  
		ATrackBase
	{
		public ATrackAT(ATrackSentence sen) : base(sen) {}

		/// <summary>
		/// Determine whether a given sentence is a ATrack AT response.
		/// </summary>
		/// <param name="sen">The sentence to test</param>
		/// <returns>True if <c>sen</c> is a AT response, otherwise false</returns>
		public static bool IsAT(ATrackSentence sen)
		{
			return sen!=null && 
				!String.IsNullOrEmpty(sen.GetField(0))&&
				sen.GetField(0).Substring(0,1)=="$";
		}


		#region NmeaBase Members
		/// <summary>
		/// Build the nmea sentence from this object. Each subclass must implement this.
		/// </summary>
		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("ATrackAT.BuildSentence() The method or operation is not implemented.");
		}

		/// <summary>
		/// Parse the nmea sentence into this object. Each subclass must implement this.
		/// </summary>
		protected override void ParseSentence(Sentence sentence)
		{
			ATrackSentence sen = sentence as ATrackSentence;
			// Rejects anything IsAT does not accept, so a parse never runs on a foreign sentence.
			if(IsAT(sen)==false)
			{
				throw new FormatException(String.Format("Not a ATrack AT {0}", sen));
			}
			try
			{			
			}
			catch (Exception e)
			{				
				// Any failure while parsing is rethrown as FormatException with the sentence text
				// and the original as inner exception.
				throw new FormatException(String.Format("Could not parse {0}", sen), e);		
			}
		}
		#endregion
	}
}
