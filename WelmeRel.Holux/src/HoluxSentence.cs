/*
 * Sentence type built by HoluxParser from raw bytes, passing true to the base Sentence
 * constructor.
 */
using Privitix.Nmea;

namespace WelmeRel.Holux
{
	public class HoluxSentence : Privitix.Nmea.Sentence
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public HoluxSentence(byte[] arrData) : base(arrData, true)
		{
		}				
	}
}
