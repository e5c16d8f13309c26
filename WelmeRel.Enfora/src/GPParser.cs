/*
 * Parser variant that skips validation: ValidateSentence returns true for any input.
 */
namespace WelmeRel.Enfora
{
    using Privitix.Nmea;
    using Privitix.Serialization;
    using Privitix.Collections;
    using Privitix.Geo;

    public class GPParser : Parser
    {
		protected override bool ValidateSentence(byte[] arrData)
		{
			return true;
		}
    }
}
