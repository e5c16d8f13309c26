/*
 * Base for notification commands. The constructor sets the route and writes the template ID and
 * then the application ID as value sentences. AddTemplateVariable then appends one value sentence
 * per variable, so variables always follow those two IDs.
 */
using System;
using Privitix.Nmea;
using Privitix.Text;
using NLog;

namespace WelmeRel.Online.Notification.Command
{
	public abstract class NotificationCmdBuilder : FRCMD
    {
        NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public NotificationCmdBuilder(ROUTE route, string strName, int iTemplateID, int iApplicationID)
            : base(null, strName, ParameterType.Nmea)
        {
            // A template ID of zero or less is rejected before any route or sentence is set.
            if (iTemplateID <= 0)
            {
                throw new ArgumentException("NotificationCommand must specify a Template");
            }

            SetRoute(route);

            AddSentence(new FRVAL("TemplateID", iTemplateID).ToSentence());
            AddSentence(new FRVAL("ApplicationID", iApplicationID).ToSentence());
        }

		/// <summary>
		/// Add a template variable for notification text output.
		/// </summary>
		/// <param name="templateVar">Template variable instance that contains the value to setup.</param>
		public virtual void AddTemplateVariable(TemplateVariable templateVar)
		{
			AddSentence(new FRVAL(templateVar.Key, templateVar.ToFRVALValueString()).ToSentence());
		}
	}
}
