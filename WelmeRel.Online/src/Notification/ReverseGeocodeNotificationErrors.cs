/*
 * Emails a report of reverse geocode errors whenever a Geocoder publishes a "Notification" event.
 * Install subscribes this class to those events, and OnEvent filters what arrives before passing
 * the message text and the geocoder's application ID to NotificationErrorsEmail. That method picks
 * a recipient from a site setting or else the default site administrator, then sends the email as
 * a server command over a direct client connection made as the system user. Upgrade turns on the
 * subscriber-enabled site setting for installs coming from a version below 4.0.0.3285.
 */
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Geo.Geocoding;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using NLog;
using System;

namespace WelmeRel.Online.Notification
{
  [Loadable(Description = "Errors notification email", Installable = true)]
  public class ReverseGeocodeNotificationErrors : ILoadable, ISubscriber
  {
    /// <summary>
    /// Static so that both OnEvent and the static NotificationErrorsEmail can log through it.
    /// </summary>
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();

    public void Load(LoadableType loadableType)
    {
    }

    public void Install(LoadableType loadableType)
    {
      // Subscribes for Geocoder events named "Notification"; OnEvent tests the same type and
      // operation string, so the two must stay in step.
      new ObjectEventManager().Subscribe(0, typeof (Geocoder), 0, this.GetType(), "Notification");
    }

    public void Upgrade(LoadableType typeInfo)
    {
      // Continues only when the old version is lower; for example, 4.0.0.3000 gets the setting
      // enabled, while 4.0.0.3285 or later returns with settings untouched.
      if (!(new Version(typeInfo.OldVersion) < new Version("4.0.0.3285")))
        return;
      SiteSettings siteSettings = SettingsManager.GetSiteSettings();
      siteSettings.SetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_ENABLED", true);
      ((BOBase) siteSettings).Update();
    }

    public System.Collections.Generic.List<Type> Dependencies
    {
      get
      {
        return (System.Collections.Generic.List<Type>) null;
      }
    }

    public int ID
    {
      get
      {
        return 0;
      }
    }

    public void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
    {
      try
      {
        // The check uses exact type equality, so a subclass of Geocoder does not pass, and an
        // argument that is not a string is ignored.
        if (!(sender.GetType() == typeof (Geocoder)) || !(strOperation == "Notification") || !(arg is string))
          return;
        ReverseGeocodeNotificationErrors.NotificationErrorsEmail((string) arg, ((Geocoder) sender).Context.ApplicationID);
      }
      catch (Exception ex)
      {
        // Every exception is logged and swallowed here, so none reaches the publisher.
        ReverseGeocodeNotificationErrors.m_nlog.ErrorException(ex.GetType().ToString(), ex);
      }
    }

    public static void NotificationErrorsEmail(string msg, int iApplicationID)
    {
      SiteSettings siteSettings = SettingsManager.GetSiteSettings();
      object obj = siteSettings.GetValue("REVERSE_GEOCODE_ERRORS_NOTIFICATION_ALERT_SUBSCRIBER_EMAIL");
      string to = obj != null ? (string) obj : null;
      // An empty or missing setting falls back to the email of the default site administrator, if
      // there is one.
      if (string.IsNullOrEmpty(to))
      {
        GateUser administratorGateUser = GateUser.GetDefaultSiteAdminAdministrator();
        if (administratorGateUser != null)
          to = administratorGateUser.Email;
      }
      // With no address from either source, the method returns without sending anything.
      if (string.IsNullOrEmpty(to))
        return;
      SystemUser systemUser = new SystemUser();
      // The connection and send run under the system user for the length of this using block.
      using (AuthenticationManager.SwitchUser((User) systemUser))
      {
        WelmeRelClientDirect welmeRelClientDirect = new WelmeRelClientDirect();
        try
        {
          Privitix.Directory.Application application = new Privitix.Directory.Application();
          ((BOItem) application).LoadByID(iApplicationID);
          welmeRelClientDirect.Connect((GateUser) systemUser);
          welmeRelClientDirect.CmdToServer(new WelmeRel.Online.Notification.Email.Command.SendEmailOutgoingCmdBuilder(null, to, "Reverse geocode errors", string.Format("<p>Hi, this is an automated email from your WelmeRel Server.</p> {0}\nServer: {1}. Application name: {2}.", msg, ServerHostname.GetServerHostname(), application.Name), true));
        }
        catch (Exception ex)
        {
          ReverseGeocodeNotificationErrors.m_nlog.ErrorException(string.Format("Error when sending email to address '{0}'", (object) to), ex);
        }
        finally
        {
          // Disconnect sits in finally, so it runs even when loading, connecting or sending
          // throws.
          welmeRelClientDirect.Disconnect();
        }
      }
    }
  }
}
