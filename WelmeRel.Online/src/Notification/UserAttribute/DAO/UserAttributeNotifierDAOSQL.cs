/*
 * Stores user attribute notifier settings in a child table, user_attribute_notifier, that is
 * linked to the base notifier row through notifier_id. Each property reads or writes one column of
 * that child row. The constructor registers the table, OnDataSetCreated relates it to the parent,
 * and the insert and load hooks keep the child's notifier_id equal to the parent ID. On save of an
 * existing notifier whose key changed, Update deletes the user attributes stored under the old key
 * before saving.
 */
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online.Notification.DAO;
using System.Data;
using System.Data.Common;

namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public abstract class UserAttributeNotifierDAOSQL : NotifierDAOSQL
  {
    /// <summary>
    /// Every column accessor and the DataSet relation refer to this table name.
    /// </summary>
    private readonly string CHILD_TABLE = "user_attribute_notifier";

    public string Header
    {
      get
      {
        return this.GetString(this.CHILD_TABLE, "header");
      }
      set
      {
        this.SetString(this.CHILD_TABLE, "header", value);
      }
    }

    public string Type
    {
      get
      {
        return this.GetString(this.CHILD_TABLE, "type");
      }
      set
      {
        this.SetString(this.CHILD_TABLE, "type", value);
      }
    }

    public string Key
    {
      get
      {
        return this.GetString(this.CHILD_TABLE, "attribute_key");
      }
      set
      {
        this.SetString(this.CHILD_TABLE, "attribute_key", value);
      }
    }

    public string StartValue
    {
      get
      {
        return this.GetString(this.CHILD_TABLE, "attribute_value_start");
      }
      set
      {
        this.SetString(this.CHILD_TABLE, "attribute_value_start", value);
      }
    }

    public string EndValue
    {
      get
      {
        return this.GetString(this.CHILD_TABLE, "attribute_value_end");
      }
      set
      {
        this.SetString(this.CHILD_TABLE, "attribute_value_end", value);
      }
    }

    public override int ApplicationID
    {
      get
      {
        return this.GetInteger(this.CHILD_TABLE, "application_id");
      }
      set
      {
        // Writes the value to both the parent (through base) and the child row so they agree; the
        // getter reads only the child column.
        base.ApplicationID = value;
        this.SetInteger(this.CHILD_TABLE, "application_id", value);
      }
    }

    public UserAttributeNotifierDAOSQL() : base(true)
    {
      this.AddTable(this.CHILD_TABLE);
    }

    protected override void OnDataSetCreated(DataSet ds)
    {
      base.OnDataSetCreated(ds);
      // The last argument, false, creates the relation without constraints, so the DataSet does
      // not enforce that a child row has a matching parent row.
      ds.Relations.Add("user_attribute_notifier_notifier", ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"], ds.Tables[this.CHILD_TABLE].Columns["notifier_id"], false);
    }

    protected override void OnRowInserted(RowUpdatedEventArgs e)
    {
      base.OnRowInserted(e);
      if (!(e.Row.Table.TableName == PARENT_TABLE_NAME))
        return;
      // Once the parent row is inserted, its ID exists and is copied into the child row's
      // notifier_id.
      this.SetInteger(this.CHILD_TABLE, "notifier_id", this.ID);
    }

    protected override void OnLoaded(string strTableName)
    {
      if (strTableName == PARENT_TABLE_NAME)
      {
        // The child row is fetched only after the parent loads, because its filter needs the
        // parent ID; if none exists, a new child row is started carrying that ID.
        this.Fill("SELECT * FROM " + this.CHILD_TABLE + " WHERE notifier_id = " + this.ID, this.CHILD_TABLE);
        if (this.IsDerivedTableEmpty(this.CHILD_TABLE))
          this.SetInteger(this.CHILD_TABLE, "notifier_id", this.ID);
      }
      base.OnLoaded(strTableName);
    }

    public override void Update()
    {
      if (!this.IsBaseNew)
      {
        // Compares the stored key with the edited key; renaming "speed" to "speedlimit", for
        // example, removes every user attribute named "speed".
        string originalKey = this.GetOriginal(this.CHILD_TABLE, "attribute_key").ToString();
        string currentKey = this.GetCurrent(this.CHILD_TABLE, "attribute_key").ToString();
        if (originalKey != currentKey)
        {
          UserAttributeWriter attributeWriter = new UserAttributeWriter();
          attributeWriter.LoadByName(originalKey);
          attributeWriter.RemoveAll();
          ((BOBase) attributeWriter).Update();
        }
      }
      // The base save runs after any old-key attributes are removed.
      base.Update();
    }
  }
}
