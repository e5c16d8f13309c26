/*
 * Builds the _EmailNotification command that EmailNotificationCmdExe handles, routed to the email
 * device with the given ID. After the base's template and application IDs it appends the subject,
 * ishtml and, only when requested, replacenewlinechar sentences, which are the names that executor
 * reads.
 */
using System;
using Privitix.Nmea;
using Privitix.Text;
using WelmeRel.Online.Notification.Command;

namespace WelmeRel.Online.Notification.Email.Command
{
	/// <summary>
	/// Helper class that can be used when building email commands.
	/// </summary>
	public class EmailNotificationCmdBuilder : NotificationCmdBuilder
    {
        /// <summary>
        /// Leaves newline characters unchanged.
        /// </summary>
        public EmailNotificationCmdBuilder(int iApplicationID, int iEmailDeviceID, int iMessageTemplateID, string strSubject, bool bIsContentHtml)
            : this(iApplicationID, iEmailDeviceID, iMessageTemplateID, strSubject, bIsContentHtml, false)
        {
        }

        public EmailNotificationCmdBuilder(int iApplicationID, int iEmailDeviceID, int iMessageTemplateID,
            string strSubject, bool bIsContentHtml, bool bReplaceNewLineChars)
            : base(new ROUTE("device", iEmailDeviceID.ToString(), "email"), "_EmailNotification", iMessageTemplateID, iApplicationID)
        {
            // Runs only after the base constructor, so a bad template ID is reported before a bad
            // device ID.
            if (iEmailDeviceID <= 0)
            {
                throw new ArgumentException("Device ID must be set");
            }

            if (strSubject == null)
            {
                strSubject = String.Empty;
            }

            AddSentence(new FRVAL("subject", strSubject).ToSentence());
            AddSentence(new FRVAL("ishtml", bIsContentHtml).ToSentence());
            // Omitted when false; the executor's flag then keeps its default of false.
            if (bReplaceNewLineChars) AddSentence(new FRVAL("replacenewlinechar", bReplaceNewLineChars).ToSentence());
        }
	}
}
