using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Message.DAO;

namespace WelmeRel.Online.Net.Providers
{
  /// <summary>
  /// DAO for sms route providers. Add one extra table for the database.
  /// </summary>
  public class SmsRouteProviderDAOSQL : ProviderDAOSQL
  {
    /// <summary>
    /// Each row holds one setting, and conf_type tells them apart: 0 is an application tag ID, 1 is
    /// a phone prefix, 2 is the single MSISDN. conf_value is stored as a string.
    /// </summary>
    private const string CONFIGURATION_TABLE = "message_provider_sms_route";
    private List<int> m_lstApplicationTags = null;
    private List<string> m_lstPhoneNumbers = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="SmsRouteProviderDAOSQL"/> class.
    /// </summary>
    public SmsRouteProviderDAOSQL () : base ()
    {
      AddTable (CONFIGURATION_TABLE);
      // Negative seed and step give new rows temporary IDs -1, -2, ... that cannot clash with the stored keys
      // given to the rows inserted before them (as the e-mail route's DAO does).
      DataSet.Tables[CONFIGURATION_TABLE].Columns["msg_prov_sms_route_id"].AutoIncrementSeed = -1;
      DataSet.Tables[CONFIGURATION_TABLE].Columns["msg_prov_sms_route_id"].AutoIncrementStep = -1;
    }

    /// <summary>
    /// Gets or sets the execution order.
    /// </summary>
    /// <value>
    /// The execution order.
    /// </value>
    public int ExecutionOrder
    {
      get { return GetInteger ("message_provider", "execution_order"); }
      set { SetInteger ("message_provider", "execution_order", value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SmsRouteProviderDAOSQL"/> has been deleted.
    /// </summary>
    /// <value>
    /// <c>true</c> if deleted; otherwise, <c>false</c>.
    /// </value>
    public bool Deleted
    {
      get { return GetBool ("message_provider", "deleted"); }
      set { SetBool ("message_provider", "deleted", value); }
    }


    /// <summary>
    /// Gets the application tags to which this provider will antenna GPRMC messages to directory.
    /// </summary>
    /// <value>
    /// The application tags.
    /// </value>
    public List<int> ApplicationTags
    {
      get
      {
        if (m_lstApplicationTags == null)
        {
          m_lstApplicationTags = new List<int> ();
          // This is built lazily from the rows that are not deleted, then cached. Edits made
          // through the returned list are kept in memory until Update writes them out.
          foreach (DataRow row in DataSet.Tables[CONFIGURATION_TABLE].Rows)
          {
            if (row.RowState != DataRowState.Deleted && GetInteger ("conf_type", row) == 0)
            {
              m_lstApplicationTags.Add (GetInteger ("conf_value", row));
            }
          }
        }
        return m_lstApplicationTags;
      }
    }

    /// <summary>
    /// Sets the application tags.
    /// </summary>
    /// <param name="arrAppTagIDs">The array of application tag ids.</param>
    public void SetApplicationTags (int[] arrAppTagIDs)
    {
      // Only the cache is replaced here. Rows are added or deleted when Update runs, so nothing
      // reaches the database before then.
      m_lstApplicationTags = new List<int> ();
      if (arrAppTagIDs != null)
      {
        m_lstApplicationTags.AddRange (arrAppTagIDs);
      }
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
      get
      {
        if (m_lstPhoneNumbers == null)
        {
          m_lstPhoneNumbers = new List<string> ();
          foreach (DataRow row in DataSet.Tables[CONFIGURATION_TABLE].Rows)
          {
            if (row.RowState != DataRowState.Deleted && GetInteger ("conf_type", row) == 1)
            {
              m_lstPhoneNumbers.Add (GetString ("conf_value", row));
            }
          }
        }
        return m_lstPhoneNumbers;
      }
    }

    /// <summary>
    /// Sets the phone numbers.
    /// </summary>
    /// <param name="arrPhoneNumbers">The array of phone numbers.</param>
    public void SetPhoneNumbers (string[] arrPhoneNumbers)
    {
      m_lstPhoneNumbers = new List<string> ();
      if (arrPhoneNumbers != null)
      {
        m_lstPhoneNumbers.AddRange (arrPhoneNumbers);
      }
    }

    /// <summary>
    /// Gets or sets the MSISDN for a single application.
    /// </summary>
    /// <value>
    /// The MSISDN for a single application.
    /// </value>
    public MSISDN MSISDN
    {
      get
      {
        // Unlike tags and phone numbers, this is not cached. The first type-2 row is parsed again
        // on every read.
        foreach (DataRow row in DataSet.Tables[CONFIGURATION_TABLE].Rows)
        {
          if (row.RowState != DataRowState.Deleted && GetInteger ("conf_type", row) == 2)
          {
            return Privitix.Message.MSISDN.Parse (GetString ("conf_value", row));
          }
        }
        return MSISDN.Empty;
      }
      set
      {
        // First, find if any existing setting (since this is unique).
        DataRow row = null;
        foreach (DataRow r in DataSet.Tables[CONFIGURATION_TABLE].Rows)
        {
          if (r.RowState != DataRowState.Deleted && GetInteger ("conf_type", r) == 2)
          {
            row = r;
            break;
          }
        }

        // If no row, create a new row (but don't add yet in case value is null)
        if (row == null)
        {
          row = DataSet.Tables[CONFIGURATION_TABLE].NewRow ();
          SetInteger (row, "msg_prov_id", ID);
          SetInteger (row, "conf_type", 2);
        }
        // When the value is empty on an existing row, conf_value is overwritten instead of the row
        // being deleted.
        SetString (row, "conf_value", value.Raw);

        // A new row is attached only when the value is not empty, so setting an empty MSISDN never
        // creates a row.
        if (row.RowState == DataRowState.Detached && !value.IsEmpty ())
        {
          DataSet.Tables[CONFIGURATION_TABLE].Rows.Add (row);
        }
      }
    }

    /// <summary>
    /// Cache for ApplicationTags and PhoneNumbers, to avoid going through the whole
    /// table with every read.
    /// </summary>
    protected void InvalidateConfigurationList ()
    {
      m_lstApplicationTags = null;
      m_lstPhoneNumbers = null;
    }

    /// <summary>
    /// Called when the DAO has filled the table. Make sure to fill the configuration
    /// table as well when the <c>message_provider</c> object is being filled.
    /// </summary>
    /// <param name="strTableName">Name of the loaded table.</param>
    protected override void OnLoaded (string strTableName)
    {
      base.OnLoaded (strTableName);
      if (strTableName == "message_provider")
      {
        InvalidateConfigurationList ();
        // The configuration rows are loaded right after the provider row because they need the
        // provider ID. The cache is cleared first so it is rebuilt from these rows.
        this.Fill ("SELECT * FROM message_provider_sms_route WHERE msg_prov_id = " + this.ID, CONFIGURATION_TABLE);
      }
    }

    /// <summary>
    /// Called when a row has been inserted into the dataset, but not yet updated in the DB. We
    /// must set the provider ID for the configuration table.
    /// </summary>
    /// <param name="e">The <see cref="System.Data.Common.RowUpdatedEventArgs"/> instance containing the event data.</param>
    protected override void OnRowInserted (RowUpdatedEventArgs e)
    {
      base.OnRowInserted (e);
      if (e.Row.Table.TableName == "message_provider")
      {
        // New configuration rows were created with the ID as it was before insert. They get the
        // real ID here, once the provider row has one.
        foreach (DataRow row in DataSet.Tables[CONFIGURATION_TABLE].Rows)
        {
          SetInteger (row, "msg_prov_id", this.ID);
        }
      }
    }

    public override void Update ()
    {
      if (BaseDataRow.RowState != DataRowState.Deleted)
      {
        // Update the configuration table as necessary
        // First, remove any rows that are equal to one of the tags
        foreach (DataRow r in DataSet.Tables[CONFIGURATION_TABLE].Rows)
        {
          switch (GetInteger ("conf_type", r))
          {
            // Application tags
            case 0:
              if (!ApplicationTags.Contains (GetInteger ("conf_value", r)))
              {
                r.Delete ();
              }
              break;
            // Phone numbers
            case 1:
              if (!PhoneNumbers.Contains (GetString ("conf_value", r)))
              {
                r.Delete ();
              }
              break;
          }
        }

        // Then look for differences between cash and memory
        int iProviderID = GetInteger ("msg_prov_id", BaseDataRow);

        // First lock up application tags
        foreach (int iApplicationTagID in ApplicationTags)
        {
          // The tag is compared as text, so "7" matches the ID 7 but "07" would not.
          DataRow row = FindRow (CONFIGURATION_TABLE, delegate (DataRow r) { return GetInteger ("conf_type", r) == 0 && GetString ("conf_value", r) == iApplicationTagID + ""; });
          if (row == null)
          {
            row = DataSet.Tables[CONFIGURATION_TABLE].NewRow ();
            SetInteger (row, "msg_prov_id", iProviderID);
            SetInteger (row, "conf_type", 0);
            SetString (row, "conf_value", iApplicationTagID + "");
            DataSet.Tables[CONFIGURATION_TABLE].Rows.Add (row);
          }
        }

        // Then check phone numbers
        foreach (string strPhoneNumberPattern in PhoneNumbers)
        {
          DataRow row = FindRow (CONFIGURATION_TABLE, delegate (DataRow r) { return GetInteger ("conf_type", r) == 1 && GetString ("conf_value", r) == strPhoneNumberPattern; });
          if (row == null)
          {
            row = DataSet.Tables[CONFIGURATION_TABLE].NewRow ();
            SetInteger (row, "msg_prov_id", iProviderID);
            SetInteger (row, "conf_type", 1);
            SetString (row, "conf_value", strPhoneNumberPattern);
            DataSet.Tables[CONFIGURATION_TABLE].Rows.Add (row);
          }
        }
      }

      // This will also update the new rows have been altered
      base.Update ();
      // The cache is cleared after the save, so the next read reflects the stored rows again.
      InvalidateConfigurationList ();
    }

  }
}
