/*
 * Builds the _SendEmailWithRouting command with no positional parameters. Every value travels as a
 * named FRVAL sentence, and the executing command matches those sentences by name in
 * DoProcessSentence, so the names here must stay in step with it.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _SendEmailWithRouting command.
    /// </summary>
    public class SendEmailWithRoutingCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructs a <code>SendEmailWithRoutingCmdBuilder</code> object.
        /// </summary>
        public SendEmailWithRoutingCmdBuilder(string strFrom, string strTo, string strSubject, string strMessage, bool bIsBodyHtml)
            : base(null, "_SendEmailWithRouting", 0)
        {
            AddSentence(new FRVAL("From", strFrom));
            AddSentence(new FRVAL("To", strTo));
            AddSentence(new FRVAL("Subject", strSubject));
            AddSentence(new FRVAL("Message", strMessage));
            AddSentence(new FRVAL("IsBodyHtml", bIsBodyHtml));
        }
    }
}
