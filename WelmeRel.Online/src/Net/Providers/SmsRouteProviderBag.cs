using Privitix.Message;

namespace WelmeRel.Online.Net.Providers
{
  /// <summary>
  /// A serializable bag for <see cref="SmsRouteProvider"/>.
  /// </summary>
  [System.Serializable]
  public class SmsRouteProviderBag : ProviderBag
  {
    private int m_iExecutionOrder;
    private int[] m_arrApplicationTags = null;
    private string[] m_arrPhoneNumbers = null;
    private Privitix.Message.MSISDN m_msisdn = Privitix.Message.MSISDN.Empty;
    private bool m_bSupportsIncoming = false;
    private string m_strListenerURL = null;
    private string m_strVirtualASCXFilePath = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmsRouteProviderBag"/> class.
    /// </summary>
    public SmsRouteProviderBag () : base (0, null, null, true, 0, System.DateTime.MinValue, null, null, null, 0, 0, null, 0, null, false, false)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmsRouteProviderBag"/> class.
    /// </summary>
    /// <param name="pBag">The Provider Bag.</param>
    /// <param name="iExecutionOrder">The execution order.</param>
    /// <param name="arrApplicationTagIDs">The array of application tag ids.</param>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    /// <param name="msisdn">The MSISDN.</param>
    public SmsRouteProviderBag (ProviderBag pBag, int iExecutionOrder, int[] arrApplicationTagIDs, string[] arrPhoneNumbers, Privitix.Message.MSISDN msisdn) : base (pBag.ID, pBag.BoType, pBag.Name, pBag.Enabled, pBag.TypeID, pBag.Created, pBag.Url, pBag.Username, pBag.Password, pBag.CallInterval, pBag.CustomLong, pBag.CustomString, pBag.Timeout, pBag.RouteLabel, pBag.DefaultProvider, pBag.IsStarted)
    {
      m_iExecutionOrder = iExecutionOrder;
      // The arrays are stored by reference, so changes the caller makes later show through
      // ApplicationTags and PhoneNumbers.
      m_arrApplicationTags = arrApplicationTagIDs;
      m_arrPhoneNumbers = arrPhoneNumbers;
      m_msisdn = msisdn;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmsRouteProviderBag"/> class.
    /// </summary>
    /// <param name="pBag">The Provider Bag.</param>
    /// <param name="iExecutionOrder">The execution order.</param>
    /// <param name="arrApplicationTagIDs">The array of application tag ids.</param>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    /// <param name="msisdn">The MSISDN.</param>
    public SmsRouteProviderBag (ProviderBag pBag, int iExecutionOrder, int[] arrApplicationTagIDs, string[] arrPhoneNumbers, Privitix.Message.MSISDN msisdn, bool bSupportsIncoming, string strListenerURL) : this (pBag, iExecutionOrder, arrApplicationTagIDs, arrPhoneNumbers, msisdn)
    {
      // The shorter constructors leave SupportsIncoming false and ListenerURL null.
      m_bSupportsIncoming = bSupportsIncoming;
      m_strListenerURL = strListenerURL;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SmsRouteProviderBag"/> class.
    /// </summary>
    /// <param name="pBag">The Provider Bag.</param>
    /// <param name="iExecutionOrder">The execution order.</param>
    /// <param name="arrApplicationTagIDs">The array of application tag ids.</param>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    /// <param name="msisdn">The MSISDN.</param>
    public SmsRouteProviderBag (ProviderBag pBag, int iExecutionOrder, int[] arrApplicationTagIDs, string[] arrPhoneNumbers, Privitix.Message.MSISDN msisdn, bool bSupportsIncoming, string strListenerURL, string strVirtualASCXFilePath) : this (pBag, iExecutionOrder, arrApplicationTagIDs, arrPhoneNumbers, msisdn, bSupportsIncoming, strListenerURL)
    {
      // Only this constructor sets VirtualASCXFilePath. Every other way of building the bag
      // returns null for it.
      m_strVirtualASCXFilePath = strVirtualASCXFilePath;
    }

    /// <summary>
    /// Gets the execution order.
    /// </summary>
    /// <value>
    /// The execution order.
    /// </value>
    public int ExecutionOrder
    {
      get { return m_iExecutionOrder; }
    }

    /// <summary>
    /// Gets the application tags.
    /// </summary>
    /// <value>
    /// The application tags.
    /// </value>
    public int[] ApplicationTags
    {
      get { return m_arrApplicationTags; }
    }


    /// <summary>
    /// Gets the MSISDN for a single application.
    /// </summary>
    /// <value>
    /// The MSISDN for a single application.
    /// </value>
    public Privitix.Message.MSISDN MSISDN
    {
      get { return m_msisdn; }
    }

    /// <summary>
    /// Sets the application tags.
    /// </summary>
    /// <param name="arrApplicationTags">The array of application tags.</param>
    public void SetApplicationTags (int[] arrApplicationTags)
    {
      m_arrApplicationTags = arrApplicationTags;
    }

    /// <summary>
    /// Gets the phone numbers.
    /// </summary>
    /// <value>
    /// The phone numbers.
    /// </value>
    public string[] PhoneNumbers
    {
      get { return m_arrPhoneNumbers; }
    }

    /// <summary>
    /// Sets the phone numbers.
    /// </summary>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    public void SetPhoneNumbers (string[] arrPhoneNumbers)
    {
      m_arrPhoneNumbers = arrPhoneNumbers;
    }

    /// <summary>
    /// Gets the Supports Incoming messages flag.
    /// </summary>
    /// <value>
    /// The Supports Incoming messages.
    /// </value>
    public bool SupportsIncoming
    {
      get { return m_bSupportsIncoming; }
    }

    /// <summary>
    /// Gets the HTTP listener URL
    /// </summary>
    /// <value>
    /// The HTTP listener URL.
    /// </value>
    public string ListenerURL
    {
      get { return m_strListenerURL; }
    }

    /// <summary>
    /// Gets the virtual ASCX file path
    /// </summary>
    /// <value>
    /// The message virtual ASCX file path.
    /// </value>
    public override string VirtualASCXFilePath
    {
      get { return m_strVirtualASCXFilePath; }
    }

  }
}
