using System.Collections.Generic;
using System.Configuration;
using System.Net;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Message.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Providers
{
  /// <summary>
  /// Abstract class for any message provider that has a route type i.e. send messages 
  /// from WelmeRel to arbitrary devices. This class is basically a clone of
  /// <see cref="MessageProvider"/>, but with separated DAO.
  /// </summary>
  public abstract class SmsRouteProvider : QueuedMessageProvider, Privitix.Reflection.Web.ILoadableASCX, ILoadable
  {
    /// <summary>
    /// The version when we need to Migrate
    /// </summary>
    public static readonly System.Version MigrationVersionNumber = new System.Version ("4.0.0.2294");

    /// <summary>
    /// Gets a value indicating whether this provider supports incoming messages.
    /// </summary>
    public abstract bool SupportsIncoming { get; }

    /// <summary>
    /// Gets the virtual ASCX file path.
    /// </summary>
    public abstract string VirtualASCXFilePath { get; }

    /// <summary>
    /// Gets the directory part of the provider's listener URL.
    /// </summary>
    protected abstract string ProviderDir { get; }

    /// <summary>
    /// Created by StartHttpListener and stays null until then, which is why StopHttpListener checks
    /// for null before stopping it.
    /// </summary>
    protected System.Net.HttpListener HttpListener { get; set; }

    private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    /// <summary>
    /// Default constructor sets the DAO
    /// </summary>
    protected SmsRouteProvider ()
    {
      // Every provider of this type gets the SMS route DAO, so the cast in ConfigurationDAO
      // depends on this call staying in the base constructor.
      this.SetDaoObject (new SmsRouteProviderDAOSQL ());
    }

    /// <summary>
    /// Start the listener.
    /// </summary>
    protected virtual void StartHttpListener ()
    {
      // Each prefix is added in its own try block, so one bad host only logs an error and the
      // others are still registered before Start.
      HttpListener = new System.Net.HttpListener ();
      string serveraddress = ConfigurationManager.AppSettings ["ServerAddress"];

      string listenerURL = null;

      //Check we have a Standard Provider 
      bool bIsStandardProvider = m_IsStandardProvider ();

      // Get settings
      if (serveraddress != null)
      {
        var sitesettings = new SiteSettings ();
        sitesettings.LoadByNamespace (Privitix.Directory.Settings.WelmeRelServerNamespace);

        // The stored hostname comes first. If the configured ServerAddress is the same string, the
        // check below skips it so the same prefix is not added twice.
        string hostname = sitesettings.GetValue ("ServerHostname", typeof (string)) as string; 
        if (hostname != null)
        {
          try
          {
            listenerURL = GetHttpListenerPrefix (hostname);
            HttpListener.Prefixes.Add (listenerURL);
            m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
            // Only the standard provider, the lowest ID of its type, also listens on the shorter
            // path without the ID. This keeps that path owned by one instance.
            if (bIsStandardProvider)
            {
              listenerURL = GetStandardHttpListenerPrefix (hostname);
              HttpListener.Prefixes.Add (listenerURL);
              m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
            }
          }
          catch (System.Exception ex)
          {
            m_nlog.ErrorException (ex.GetType ().ToString (), ex);
          }
        }

        // When hostname is null this comparison is also true, so ServerAddress is then used on its
        // own.
        if (serveraddress != hostname)
        {
          try
          {
            listenerURL = GetHttpListenerPrefix (serveraddress);
            HttpListener.Prefixes.Add (listenerURL);
            m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
            if (bIsStandardProvider)
            {
              listenerURL = GetStandardHttpListenerPrefix (serveraddress);
              HttpListener.Prefixes.Add (listenerURL);
              m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
            }
          }
          catch (System.Exception ex)
          {
            m_nlog.ErrorException (ex.GetType ().ToString (), ex);
          }
        }
      }
      //If there is no setting for serveraddress in the WindowsService.exe.config
      else
      {
        try
        {
          // With no ServerAddress setting the listener binds to every host name through the "*"
          // wildcard prefix.
          listenerURL = GetHttpListenerPrefix ("*");
          HttpListener.Prefixes.Add (listenerURL);
          m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
          if (bIsStandardProvider)
          {
            listenerURL = GetStandardHttpListenerPrefix ("*");
            HttpListener.Prefixes.Add (listenerURL);
            m_nlog.Info ("HTTP: {0} {1}", listenerURL, GetType ());
          }
        }
        catch (System.Exception ex)
        {
          m_nlog.ErrorException (ex.GetType ().ToString (), ex);
        }
      }

      // Start server
      HttpListener.Start ();

      // Asynchronously wait for http requests
      HttpListener.BeginGetContext (OnNewRequest, HttpListener);
    }

    /// <summary>
    /// Stop the listener.
    /// </summary>
    protected virtual void StopHttpListener ()
    {
      if (HttpListener != null)
      {
        // The listener object is kept after Stop. A later StartHttpListener replaces it with a new
        // instance.
        HttpListener.Stop ();
      }

    }

    /// <summary>
    /// This is a method that must be overridden by the rest provider if it supports 
    /// incoming messages. If not supported, then we can just have this method empty.
    /// </summary>
    protected virtual void OnNewRequest (System.IAsyncResult result)
    {
      // BeginGetContext in StartHttpListener calls this method, so a provider that starts the
      // listener and does not override it throws on its first request.
      throw new System.NotImplementedException ("This method should be overridden in the subclass.");
    }

    /// <summary>
    /// Function to determine if this Provider instance is standard.
    /// </summary>
    /// <returns><c>true</c> if this instance is a standard provider; otherwise, <c>false</c>.</returns>
    private bool m_IsStandardProvider ()
    {
      // Providers of the exact same runtime type are sorted by ID. The one with the smallest ID is
      // the standard one; if the list is empty, no instance is standard.
      bool isStandardRoute = false;
      var nmeaServiceAppl = NmeaServiceApplication.GetNmeaServiceApplicationSingleton ();
      List<MessageProvider> stdProviderList = new List<MessageProvider> (nmeaServiceAppl.ProviderManager.GetMessageProvidersByType (this.GetType ()));
      stdProviderList.Sort (delegate(MessageProvider a, MessageProvider b) { return a.ID.CompareTo (b.ID); });
      //if we have only one provider or the first item's ID is the same with ID of the current object, then it is a standard provider.
      if (stdProviderList.Count > 0 && this.ID == stdProviderList [0].ID)
      {
        isStandardRoute = true;
      }
      return isStandardRoute;
    }

    /// <summary>
    /// Gets or sets the execution order.
    /// </summary>
    /// <value>
    /// The execution order.
    /// </value>
    public int ExecutionOrder
    {
      get { return this.ConfigurationDAO.ExecutionOrder; }
      set { this.ConfigurationDAO.ExecutionOrder = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SmsRouteProvider"/> has been deleted.
    /// </summary>
    /// <value>
    /// <c>true</c> if deleted; otherwise, <c>false</c>.
    /// </value>
    public bool Deleted
    {
      get { return this.ConfigurationDAO.Deleted; }
      set { this.ConfigurationDAO.Deleted = value; }
    }

    /// <summary>
    /// Gets the application tags to which this provider will antenna GPRMC messages to directory.
    /// </summary>
    /// <value>
    /// The application tags.
    /// </value>
    public List<int> ApplicationTags
    {
      get { return this.ConfigurationDAO.ApplicationTags; }
    }

    /// <summary>
    /// Sets the application tags.
    /// </summary>
    /// <param name="arrAppTagIDs">The array of application tag ids.</param>
    public void SetApplicationTags (int[] arrAppTagIDs)
    {
      this.ConfigurationDAO.SetApplicationTags (arrAppTagIDs);
    }

    /// <summary>
    /// Gets or sets the MSISDN for a single application.
    /// </summary>
    /// <value>
    /// The MSISDN for a single application.
    /// </value>
    public MSISDN MSISDN
    {
      get { return ConfigurationDAO.MSISDN; }
      set { ConfigurationDAO.MSISDN = value; }
    }

    /// <summary>
    /// Gets the phone number regular expressions that identify the the phones to which
    /// this provider will antenna GPRMC messages to directory.
    /// </summary>
    /// <value>
    /// The phone numbers.
    /// </value>
    public List<string> PhoneNumbers
    {
      get { return this.ConfigurationDAO.PhoneNumbers; }
    }

    /// <summary>
    /// Sets the phone numbers.
    /// </summary>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    public void SetPhoneNumbers (string[] arrPhoneNumbers)
    {
      this.ConfigurationDAO.SetPhoneNumbers (arrPhoneNumbers);
    }

    /// <summary>
    /// Gets the config DAO.
    /// </summary>
    /// <value>
    /// The config DAO.
    /// </value>
    protected SmsRouteProviderDAOSQL ConfigurationDAO
    {
      get { return (SmsRouteProviderDAOSQL)this.DAO; }
    }

    /// <summary>
    /// Convert this object to a <see cref="ProviderBag"/>.
    /// </summary>
    /// <returns>The <see cref="ProviderBag"/> instance corresponding to this object.</returns>
    public SmsRouteProviderBag ToProviderBag ()
    {
      // Null when ProviderDir is empty. In that case the bag shows no listener URL.
      string strListenerURL = m_GetListenerURL ();
      ProviderBag providerBag = new ProviderBag (this.ID, this.BOType, this.Name, this.Enabled, this.TypeID, this.Created, this.Url, this.Username, this.Password, this.CallInterval, this.CustomLong, this.CustomString, this.CallTimeout, this.RouteLabel, this.DefaultProvider, this.IsStarted);
      return new SmsRouteProviderBag (providerBag, this.ExecutionOrder, this.ApplicationTags.ToArray (), this.PhoneNumbers.ToArray (), this.MSISDN, this.SupportsIncoming, strListenerURL);
    }

    /// <summary>
    /// Gets the URL to this message provider's HTTP listener.
    /// </summary>
    /// <returns>The URL.</returns>
    private string m_GetListenerURL ()
    {
      string strListenerURL = null;

      // Set URL to Rest provider
      if (!string.IsNullOrEmpty (ProviderDir))
      {          

        // Check if we already have a uri
        var sitesettings = new SiteSettings ();
        sitesettings.LoadByNamespace (Privitix.Directory.Settings.WelmeRelServerNamespace);

        string hostname = sitesettings.GetValue ("ServerHostname", typeof (string)) as string;
        string serveraddress = ConfigurationManager.AppSettings ["ServerAddress"];
     
        // This follows the same order as StartHttpListener: hostname first, then ServerAddress.
        // When neither is set, a placeholder host is used so the admin can still see the URL
        // format.
        if (!string.IsNullOrEmpty (hostname))
        {
          strListenerURL = GetHttpListenerPrefix (hostname);
        }
        else if (!string.IsNullOrEmpty (serveraddress))
        {
          // If hostname not set but serveraddress is set, then use the serveraddress
          strListenerURL = GetHttpListenerPrefix (serveraddress);
        }
        else 
        {
          // No host name either server address, then display the default format
          strListenerURL = GetHttpListenerPrefix ("yourserver");
        }
      }

      return strListenerURL;
    }

    /// <summary>
    /// Determines whether the specified message is a match of this message provider.
    /// The way to check:
    /// 1. If there is no ApplicationTags set, it is a match
    /// 2. If there are ApplicationTags set
    ///   a) If the message is from a client (ie, we can find the user), set the cilent user id
    ///   b) If the user does not have the required tags, return false
    ///   c) If the user has the required tag, it is a match.
    /// </summary>
    /// <param name="msg">The MSG.</param>
    /// <returns>
    ///   <c>true</c> if the specified message is a match; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool IsMatchingItem (ProviderMessage msg)
    {
      // First a provider must pass the tag check, then the phone-prefix check. An empty tag list
      // or an empty prefix list lets every message through that check.
      bool matchingProvider = false;
      // ApplicaionTagID empty means its a match
      if (this.ApplicationTags.Count > 0)
      {
        // Get Client based on MSISDN/Deviceid
        if (msg.ClientUserID == 0)
        {
          // Get User
          WelmeRel.Online.Directory.Device dev = new WelmeRel.Online.Directory.Device ();
          try
          {
            // An address that has no device leaves ClientUserID at 0, so the tag check fails and
            // there is no match. The user ID found here is written back onto the message for later
            // use.
            dev.LoadByMSISDN (Privitix.Message.MSISDN.Parse (msg.ClientAddress));
            msg.ClientUserID = dev.DeviceOwnerID;
          }
          catch (DeviceNotFoundException)
          {
          }

        }

        if (msg.ClientUserID > 0)
        {
          ApplicationReader appReader = new ApplicationReader ();
          List<ApplicationBag> applications = new List<ApplicationBag> (appReader.GetApplicationsByUser (msg.ClientUserID));
          if (applications.Count > 0)
          {
            int[] applicationIDs = applications.ConvertAll (a => a.ID).ToArray ();

            // Get user's Tags
            var tagManager = new ApplicationTagManager ();
            IEnumerable<ApplicationTag> applicationTags = tagManager.GetByTaggedApplicationIDs (applicationIDs);

            // Check if user has required tag
            foreach (ApplicationTag tag in applicationTags)
            {
              if (this.ApplicationTags.Contains (tag.ID))
              {
                matchingProvider = true;
                break;
              }
            }
          }
        }
      }
      else
      {
        matchingProvider = true;
      }

      // Phone numbers are either null or using the regular '^[0-9]*$' pattern
      // Anchoring using ^ to control the recieving of messages based on phone numbers.
      bool doPreFiltering = false;
      if (matchingProvider)
      {
        if (this.PhoneNumbers.Count > 0)
        {
          foreach (string strNumTemp in this.PhoneNumbers)
          {
            // This is a plain ordinal prefix test, not a regex. For example, the pattern "4670"
            // matches "46701234567". A null ClientAddress throws here.
            if (msg.ClientAddress.StartsWith (strNumTemp))
            {
              doPreFiltering = true;
              break;
            }
          }
        }
        else
        {
          doPreFiltering = true;
        }
      }
      return matchingProvider && doPreFiltering;
    }

    /// <summary>
    /// Removes the unprocessed messages in queue.
    /// </summary>
    public void RemoveItemsInQueue ()
    {
      this.DAO.RemoveItemsInQueue ();
    }

    /// <summary>
    /// The provider GUI only displays the REST format for the admin to configure the rest url.
    /// Please see if the List of Pattern and Format of REST messages for all arguments details.
    /// </summary>
    protected virtual string GetHttpListenerPrefix (string strHostname)
    {
      string strFormat =  "http://{0}:8008/{1}" + ID + "/" + (string.IsNullOrEmpty (RouteLabel) ? string.Empty : RouteLabel + "/");
      string url = null;
      if (SupportsIncoming)
      {
        url = string.Format (strFormat, strHostname, ProviderDir);
      }
      return url;
    }

    /// <summary>
    /// For Std provider,we can only connect with REST API with the anme ololey/sms/, Please see if the List 
    /// of Pattern and Format of REST messages for all arguments details.
    /// </summary>
    protected virtual string GetStandardHttpListenerPrefix (string strHostname)
    {
      // Extra configuration for sendSMS.htpp
      string strFormat = "http://{0}:8008/{1}/" + (string.IsNullOrEmpty (RouteLabel) ? string.Empty : RouteLabel + "/");
      string url = null;
      if (SupportsIncoming)
      {
        url = string.Format (strFormat, strHostname, ProviderDir);
      }
      return url;
    }

    public override void Upgrade (LoadableType typeInfo)
    {
      base.Upgrade (typeInfo);
      // OldVersion must parse as a System.Version, or the constructor throws.
      System.Version oldVersion = new System.Version (typeInfo.OldVersion);

      //#4091 After ProviderMessagesMigration we should set ExecutionOrder property for legacy providers.
      if (oldVersion < MigrationVersionNumber)
      {
        m_SetExecutionOrderForLegacy ();
      }
    }

    private void m_SetExecutionOrderForLegacy ()
    {
      var reader = new ProviderBagReader ();
      List<ProviderBag> providerList = new List<ProviderBag> (reader.GetByType (GetType ()));
      if (providerList.Count > 0)
      {
        //We will sort it as if the prvider is an active one put it in the beginning of the provider list.
        providerList.Sort (
          delegate(ProviderBag a, ProviderBag b)
          {
            // Enabled providers sort first, and within each group lower IDs sort first. The loop
            // below therefore picks the enabled default provider with the lowest ID.
            if (a.Enabled && !b.Enabled)
              return -1;
            else if (!a.Enabled && b.Enabled)
              return 1;
            else
            {
              return a.ID.CompareTo (b.ID);
            }
          }
        );

        //Use the logic to set the order. Please See Implementation for details.
        foreach (ProviderBag providerBag in providerList)
        {
          if (m_IsActiveLegacyProvider (providerBag))
          {
            var activeProvider = this.m_LoadProviderByID (providerBag.ID);
            if (activeProvider != null)
            {
              // The active legacy depy/smsdepy should be loaded first. That's !! the whole point of this is.
              // So just set min value - 1, so that it is executed before the other providers.
              int? min = reader.GetProviderMinExecOrder ();
              // Putting it one below the current minimum makes it run before every other provider.
              // For example, a minimum of 3 gives 2. With no orders stored at all, it gets 1.
              activeProvider.ExecutionOrder = min.HasValue ? min.Value - 1 : 1;
              activeProvider.Update ();
            }
            // The loop stops after the first active legacy provider, even when loading it returns
            // null.
            break;
          }
        }

        //Start settting for addtional smsdepy.
        int maxOrder = reader.GetProviderMaxExecOrder ();
        foreach (ProviderBag providerBag in providerList)
        {

          if (!m_IsActiveLegacyProvider (providerBag))
          {
            var additionalProvider = this.m_LoadProviderByID (providerBag.ID);
            if (additionalProvider != null)
            {
              additionalProvider.ExecutionOrder = ++maxOrder;
              additionalProvider.Update ();
            }
          }
        }
      }
    }

    private bool m_IsActiveLegacyProvider (ProviderBag pb)
    {
      // Both flags must be set. A disabled default provider counts as additional and is placed
      // after the others.
      return pb.DefaultProvider && pb.Enabled;
    }

    /// <summary>
    /// Loads the provider by ID.
    /// </summary>
    /// <param name="iID">The i ID.</param>
    /// <returns></returns>
    private SmsRouteProvider m_LoadProviderByID (int iID)
    {
      var providerDAO = new Privitix.Message.ProviderReader ();
      LoadableType? typeInfo = providerDAO.GetLoadableType (iID);
      if (typeInfo.HasValue)
        return (SmsRouteProvider)TypeManager.Load (typeInfo.Value);
      else
        return null;
    }

  }
}
