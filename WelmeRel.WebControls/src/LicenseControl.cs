/*
 * Drives a license and support page. It shows the allowed and required user license counts,
 * uploads license files to the service through a command client, and shows support-expiration
 * status with a purchase link and a quote request. The constructor makes sure an API key setting
 * exists. OnLoaded refreshes the counts and the support data, and m_viewSupportInfo stores the
 * server ID, expiration, credits and per-purchase calculators in fields that the quote and
 * credit-detail handlers read later. Those fields live only for the current request, and support
 * failures are logged and appended to one error label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Text;
using NLog;
using Privitix.Nmea;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using Privitix.License;
using Privitix.Web.UI;
using WelmeRel.Online.License;
using Privitix.Directory;
using Privitix.Localization;

public class LicenseControl : UserControlBase, ILayoutContent
{
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Credits needed and total licensed users, both filled by m_viewSupportInfo and written into
    /// the quote e-mail.
    /// </summary>
    protected int m_iSupportCredits;
    protected int m_iLicenses;

    protected Label lbSupportExpirationNotification;
    protected HtmlInputFile filMyFile;
    protected Button cmdSend;
    protected Label lbStatusOK;
    protected Label lbStatusFail;
    protected Label lbMax;
    protected Label lblCurrLicenseedUsers;
    protected PlaceHolder phSupportInformation;
    protected Label lbSupportExpiration;
    protected Label lbSupportExpirationDaysLeft;
    protected LinkButton lnkPurchase;
    protected Button btnCreditDetails;
    protected Repeater repeaterCreditInfo;
    protected PlaceHolder phQuote;
    protected TextBox tbSenderAddress;
    protected TextBox tbNote;
    protected Button btnRequestQuote;
    protected PlaceHolder phQuoteFailback;
    protected TextBox tbInvoiceToAddress;
    protected TextBox tbInvoiceSubject;
    protected TextBox tbInvoiceMessage;
    protected Label lbSupportFail;
    protected Label lbSupportMessage;
    protected WelmeRel.WebControls.SiteSettingsListByNamespaceControl ApiKey;

    /// <summary>
    /// Set by m_viewSupportInfo; until it runs in this request they stay null.
    /// </summary>
    private string m_strServerID = null;
    private DateTime? m_dtSupportExpiration = null;
    private List<SupportCreditCalculator> m_listSupportCreditCalculators = null;
    
    public LicenseControl()
    {
        this.m_initServicesAccount();
    }

    /// <summary>
    /// Both views are refreshed on every load. The sender address is prefilled only on the first
    /// request, so an address the user types survives postback.
    /// </summary>
    public void OnLoaded(bool bIsPostBack)
    {
        this.m_viewLicense();
        this.m_viewSupportInfo();
        
        if (!bIsPostBack)
        {
            // get the user mail address from service
            tbSenderAddress.Text = WebContext.Session.User.Email;
        }
    }

    protected void cmdSend_Click(object sender, EventArgs e)
    {
        // Cleared first so a result from an earlier request does not linger next to the new one.
        this.lbStatusFail.Text = "";
        this.lbStatusOK.Text = "";

        try
        {
            // When no file is posted or it is empty, nothing else happens and both status labels
            // stay blank.
            if (this.filMyFile.PostedFile != null)
            {
                // Read file into a data stream
                HttpPostedFile myFile = this.filMyFile.PostedFile;
                int nFileLen = myFile.ContentLength;

                if (nFileLen > 0)
                {
                    Byte[] myData = new Byte[nFileLen];
                    myFile.InputStream.Read(myData, 0, nFileLen);

                    // The bytes are decoded as UTF-16 little-endian, so the uploaded license file
                    // is read as text in that encoding.
                    UnicodeEncoding enc = new UnicodeEncoding();
                    string myStringData = enc.GetString(myData);

                    // After a successful add, the counts and support data are read again so the
                    // page shows the new license.
                    this.m_AddLicense(myStringData);
                    this.lbStatusOK.Text = "License file added ok.";
                    this.m_viewLicense();
                    this.m_viewSupportInfo();
                }
            }
        }
        catch (System.Exception ex)
        {
            m_nlog.ErrorException(ex.GetType().ToString(), ex);
            m_nlog.Error("Message: " + ex.Message);
            this.lbStatusFail.Text = ex.Message;
        }
    }

    /// <summary>
    /// Connects as the current directory user with the "TRUST" argument and no password. Disconnect
    /// sits in finally so the connection closes even when the command throws; the exception still
    /// reaches cmdSend_Click.
    /// </summary>
    private void m_AddLicense(string strXml)
    {
        WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());

        try
        {
            client.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username, null);

            client.CmdToServer(new WelmeRel.Online.License.Command.AddLicenseCmdBuilder(strXml));
        }
        finally
        {
            client.Disconnect();
        }
    }

    /// <summary>
    /// The setting is created only when GetValue returns null, so an existing key, even an empty
    /// one, is left as is. The cache reset lets later settings reads see the new entry.
    /// </summary>
    private void m_initServicesAccount()
    {
        Privitix.Directory.SiteSettings siteSettings = new Privitix.Directory.SiteSettings();

        // Read the site settings
        siteSettings.LoadByNamespace("Services Account");

        if (siteSettings.GetValue("Api Key") == null)
        {
            siteSettings.SetValue("Api Key", string.Empty, "Enter your Services Api Key", true);
            siteSettings.Update();
            Privitix.Directory.SettingsManager.ResetSiteSettingsCache();
        }
    }

    private void m_viewLicense()
    {
        LicenseManager lm = new LicenseManager();

        this.lbMax.Text = lm.MaximumAllowedUsers.ToString();
        this.lblCurrLicenseedUsers.Text = lm.UsersThatRequiresLicense.ToString();
    }

    private void m_viewSupportInfo()
    {
        try
        {
            // One UTC date is used for credits, calculators and days left, so they all agree
            // within a request.
            DateTime todayUtcDate = DateTime.UtcNow.Date;

            m_strServerID = ServerID.GetServerID();            
            SupportLicenseManager slm = new SupportLicenseManager(m_strServerID);

            m_dtSupportExpiration = slm.GetExpirationDate();
            m_iSupportCredits = slm.GetNecessaryCredit(todayUtcDate);
            m_listSupportCreditCalculators = slm.GetCreditCalculationDetails(todayUtcDate);
            // Reset before summing: calculators with 5 and 10 licensed users give 15.
            m_iLicenses = 0;
            foreach (SupportCreditCalculator cc in m_listSupportCreditCalculators)
            {
                m_iLicenses += cc.LicensedUsers;
            }            
            
            // Every support widget is hidden or disabled first and shown only by the branches
            // below, so a missing expiration date leaves the section hidden.
            this.phSupportInformation.Visible = false;
            this.phQuote.Visible = false;
            lnkPurchase.Visible = false;
            btnCreditDetails.Enabled = false;

            if (m_dtSupportExpiration.HasValue)
            {
                this.phSupportInformation.Visible = true;
                
                Locale locale = WebContext.Session.Locale;
                this.lbSupportExpiration.Text = locale.TimeZone.ToLocalTime(m_dtSupportExpiration.Value).ToString("d", locale.CultureInfo);

                bool hasEarlyBirdCoupon = false;
                // TimeSpan.Days truncates toward zero. An expiration 10 days 6 hours after today
                // gives 10, and one 12 hours before today gives 0.
                int daysLeft = (m_dtSupportExpiration.Value - todayUtcDate).Days;
                // Zero or negative means expired: 0 reads "expired today" and -3 reads "expired 3
                // days ago"; the days-left label shows "Expired" in both cases.
                if (daysLeft <= 0)
                {
                    int daysExpired = Math.Abs(daysLeft);
                    string strExpired;
                    if (daysExpired == 0)
                    {
                        strExpired = "today";
                    }
                    else
                    {
                        strExpired = string.Format("{0} {1} ago", daysExpired, daysExpired > 1 ? "days" : "day");
                    }

                    lbSupportExpirationNotification.Text = string.Format("Your Update & Support expired {0}.", strExpired);
                    lbSupportExpirationNotification.Visible = true;
                    lbSupportExpirationNotification.CssClass = "error";

                    lbSupportExpirationDaysLeft.Text = "Expired";
                }
                else
                {
                    // The notice appears only with 30 or fewer days left, and 1 day uses the
                    // singular. Only this branch sets the early-bird flag, so the coupon parameter
                    // is added only before expiry.
                    lbSupportExpirationNotification.Visible = daysLeft <= 30;
                    string msg = "Your Update & Support is due to expire in {0} {1}. 10% discount is applied when purchasing before expiration date.";
                    lbSupportExpirationNotification.CssClass = "notice";
                    lbSupportExpirationNotification.Text = string.Format(msg, daysLeft, daysLeft > 1 ? "days" : "day");

                    lbSupportExpirationDaysLeft.Text = string.Format("({0} {1})", daysLeft, daysLeft > 1 ? "days" : "day");

                    hasEarlyBirdCoupon = true;
                }

                // The purchase link and credit details turn on only when credits are needed. The
                // hash is built from the same server ID, credit count and date string that go into
                // the link.
                if (m_iSupportCredits > 0)
                {
                    string dateString = UrlHash.DateToStr(DateTime.UtcNow);
                    UrlHash hash = new UrlHash(m_strServerID, m_iSupportCredits, dateString);

                    // Production
                    string productNumber = "300575574";

                    string urlFormat = "window.open('http://shop12.vendor.example/go?PRODUCT[{0}]={1}&ADD[{0}][SERVER_ID]={2}&ADD[{0}][DATE]={3}&ADD[{0}][HASH]={4}&hidecoupon=1&pc=mfyx2&csp=0&usp=0{5}');";

                    // Placeholders: {0} product number, {1} credits, {2} server ID, {3} date
                    // string, {4} hash, {5} optional coupon parameter.
                    this.lnkPurchase.OnClientClick = string.Format(urlFormat, productNumber, m_iSupportCredits, m_strServerID, dateString, hash.GetHash(), hasEarlyBirdCoupon ? "&COUPON1=earlybird" : "");
                    lnkPurchase.Visible = true;
                    btnCreditDetails.Enabled = true;

                    // At 1000 credits or more, the quote request panel is shown as well.
                    if (m_iSupportCredits >= 1000)
                    {
                        phQuote.Visible = true;
                    }                    
                }
            }
        }
        catch(Exception ex)
        {
            m_nlog.ErrorException(ex.GetType().ToString(), ex);
            m_nlog.Error("Message: " + ex.Message);
            this.m_ShowSupportError(ex.Message);
        }
    }

    /// <summary>
    /// Appends with a comma separator, so several failures in one request all stay visible.
    /// </summary>
    private void m_ShowSupportError(string strError)
    {
        if (this.lbSupportFail.Text.Length > 0)
        {
            this.lbSupportFail.Text += ", " + strError;
        }
        else
            this.lbSupportFail.Text = strError;
    }

    /// <summary>
    /// Checks the sender address, builds a CSV of per-purchase credit data, fills the fallback text
    /// boxes, then sends the mail through the service as the system user.
    /// </summary>
    protected void BtnRequestQuote_Click(object sender, EventArgs e)
    {        
        try
        {
            string strEmailFrom = tbSenderAddress.Text;
            if (string.IsNullOrEmpty(strEmailFrom))
            {
                throw new Exception("Please fill the sender e-mail address.");
            }

            if (!User.IsValidEmail(strEmailFrom))
            {
                throw new Exception("Sender e-mail address format is not valid");
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Purchase date,Licensed users,Start date,Expiration date,Credits to extend");
            foreach (SupportCreditCalculator cc in m_listSupportCreditCalculators)
            {
                // Quoted slashes keep the date separator as "/" in any culture. Credits use two
                // decimals in invariant culture, so 12.5 becomes 12.50 and no comma decimal splits
                // a CSV column.
                string[] lines = new string[] { 
                    cc.PurchaseDate.ToString("dd'/'MM'/'yyyy"),
                    cc.LicensedUsers.ToString(),
                    cc.StartDate.ToString("dd'/'MM'/'yyyy"),
                    cc.ExpirationDate.ToString("dd'/'MM'/'yyyy"),                    
                    cc.Credits.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)};

                sb.AppendLine(string.Join(",", lines));
            }

            string emailTo = "support@vendor.example";
            string subject = "WelmeRel Update and Support";

            // Reads fields set by m_viewSupportInfo. If they were not set in this request, the
            // loop above or .Value throws, and the catch below reports it.
            string body = "ServerID: " + m_strServerID + 
                "\nCredits: " + m_iSupportCredits +
                "\nTotal licenses: " + m_iLicenses +    
	            "\nCurrent expiration date: " + m_dtSupportExpiration.Value.ToString("dd'/'MM'/'yyyy") +    
                "\nSender: " + strEmailFrom +
                "\nNote: " + tbNote.Text +
                "\nLicenses: " + sb.ToString();

            tbInvoiceToAddress.Text = emailTo;
            tbInvoiceSubject.Text = subject;            
            tbInvoiceMessage.Text = body;


            // The fallback panel with the prefilled message is shown before sending and hidden
            // only after the send succeeds. On any failure the user still sees the text and can
            // send it another way.
            phQuoteFailback.Visible = true;
            WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());            
            client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            client.CmdToServer(new SendEmailWithRoutingCmdBuilder(strEmailFrom, emailTo, subject, body, false));            
            client.Disconnect();
            lbSupportMessage.Text = "Email has been sent to " + emailTo;
            phQuoteFailback.Visible = false;
        }
        catch (Exception ex)
        {
            m_nlog.ErrorException(ex.GetType().ToString(), ex);
            m_nlog.Error("Message: " + ex.Message);
            this.m_ShowSupportError(ex.Message);
        }
    }

    protected void BtnCreditDetails_Click(object sender, EventArgs e)
    {
        try
        {
            // Binds the calculators stored by m_viewSupportInfo; the button is enabled only when
            // credits are needed.
            repeaterCreditInfo.DataSource = m_listSupportCreditCalculators;
            repeaterCreditInfo.DataBind();
            repeaterCreditInfo.Visible = true;
        }
        catch (Exception ex)
        {
            m_nlog.ErrorException(ex.GetType().ToString(), ex);
            m_nlog.Error("Message: " + ex.Message);
            this.m_ShowSupportError(ex.Message);           
        }
    }

    /// <summary>
    /// Uses the same conversion as the expiration label: the session locale's time zone, then the
    /// culture's short date pattern "d". It is protected so markup can call it.
    /// </summary>
    protected string FormatDate(DateTime dt)
    {
        Locale locale = WebContext.Session.Locale;
        return locale.TimeZone.ToLocalTime(dt).ToString("d", locale.CultureInfo);
    }
}
