using WelmeRel.Online.Net.Command;
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Command
{
	/// <summary>
	/// Builds the _SelectListeners command
	/// </summary>
	public class SelectListenersCmdBuilder : FRCMD
	{
		/// <summary>
		/// Takes no parameters (count 0).
		/// </summary>
		public SelectListenersCmdBuilder() : base(null, "_SelectListeners", 0)
		{
		}
	}
}
