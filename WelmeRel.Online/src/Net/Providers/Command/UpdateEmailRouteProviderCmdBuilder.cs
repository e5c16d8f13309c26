using System;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _UpdateEmailRouteProvider command.
    /// </summary>
    public class UpdateEmailRouteProviderCmdBuilder : UpdateProviderCmdBuilder
    {
        /// <summary>
        /// Constructs a <code>UpdateEmailRouteProviderCmdBuilder</code> object.
        /// </summary>
        public UpdateEmailRouteProviderCmdBuilder(EmailRouteProviderBag erpBag)
            : base(erpBag, "_UpdateEmailRouteProvider")
        {
            // Tag IDs and address patterns are sent as one string separated by ";", so tags 2 and
            // 5 become "2;5".
            AddSentence(new FRVAL("ExecutionOrder", erpBag.ExecutionOrder));
            string[] appTagIDs = Array.ConvertAll<int, string>(erpBag.ApplicationTags, item => item.ToString());
            AddSentence(new FRVAL("ApplicationTagIDs", String.Join(";", appTagIDs)));
            AddSentence(new FRVAL("EmailAddressPatterns", string.Join(";", erpBag.EmailAddressPatterns)));

            AddSentence(new FRVAL("SmtpSender", erpBag.SmtpSender));
            AddSentence(new FRVAL("SmtpHostname", erpBag.SmtpHostname));

            // The port is only sent when set; a missing SmtpPortNumber value means "not set", not
            // zero.
            if (erpBag.SmtpPortNumber.HasValue) //Due to FRVAL issues we need to add these vars a little weird, see _UpdateEmailRouteProvider
            {
                AddSentence(new FRVAL("SmtpPortNumber", erpBag.SmtpPortNumber.Value)); //already a int
            }

            AddSentence(new FRVAL("SmtpUsername", erpBag.SmtpUsername));
            AddSentence(new FRVAL("SmtpPassword", erpBag.SmtpPassword));
            
            // SSL is only sent when set; a missing SmtpSslEnabled value means "not set", not
            // false.
            if (erpBag.SmtpSslEnabled.HasValue) //Due to FRVAL issues we need to add these vars a little weird, see _UpdateEmailRouteProvider
            {
                AddSentence(new FRVAL("SmtpSslEnabled", erpBag.SmtpSslEnabled.Value));  //already a bool
            }
        }
    }
}
