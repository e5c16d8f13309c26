/*
 * Builds the _UpdateSmsRouteProvider command, the same name UpdateSmsRouteProviderCmdExe reports.
 * Its sentence names match the ones that class reads, and lists are joined with semicolons so the
 * executor can split them again.
 */
namespace WelmeRel.Online.Net.Providers.Command
{
    using Privitix.Nmea;

    /// <summary>
    /// Update the sms provider.
    /// </summary>                
    public class UpdateSmsRouteProviderCmdBuilder : WelmeRel.Online.Net.Command.UpdateProviderCmdBuilder
    {
        /// <summary>
        /// Intialize the command.
        /// </summary>        
        public UpdateSmsRouteProviderCmdBuilder(SmsRouteProviderBag cpBag)
            : base(cpBag, "_UpdateSmsRouteProvider")
        {
            this.AddSentence(new FRVAL("ExecutionOrder", cpBag.ExecutionOrder));
            this.AddSentence(new FRVAL("MSISDN", cpBag.MSISDN.Raw));
            // Tag IDs are turned into strings so they can be joined: tags [4, 7] become "4;7". An
            // empty array gives an empty value, which the executor leaves as null.
            string []arrApplicationTags = System.Array.ConvertAll(cpBag.ApplicationTags, item => item.ToString());
            this.AddSentence(new FRVAL("ApplicationTagIDs", string.Join(";", arrApplicationTags)));
            this.AddSentence(new FRVAL("PhoneNumbers", string.Join(";", cpBag.PhoneNumbers)));
        }
    }

}
