using Privitix.DAO;
using System;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
    public abstract class ApplicationDefinitionWriterDAOSQL : DAOList
    {
        private const string TABLE_NAME = "application_def";

        public ApplicationDefinitionWriterDAOSQL() : base(TABLE_NAME)
        {
        }

        public virtual void Add(ApplicationDefinition appDef)
        {
            // Matching by name makes Add an upsert: an existing definition with the same name is
            // overwritten instead of duplicated.
            System.Data.DataRow dataRow = this.FindRow(TABLE_NAME, (System.Data.DataRow dr) =>
            {
                return appDef.Name == this.GetString("application_def_name", dr);
            });

            if (dataRow == null)
            {
                dataRow = base.DataSet.Tables[TABLE_NAME].NewRow();
            }

            this.SetString(dataRow, "application_def_name", appDef.Name);
            this.SetString(dataRow, "application_def_description", appDef.Description);
            this.SetInteger(dataRow, "type_id", appDef.TypeId);

            // Only a new, detached row is added to the table; an existing row is already tracked
            // and is only updated.
            if (dataRow.RowState == System.Data.DataRowState.Detached)
            {
                this.DataSet.Tables[TABLE_NAME].Rows.Add(dataRow);
            }
        }

        public void Load()
        {
            // Load must run before Add, so existing names are found.
            Fill("SELECT * FROM application_def", TABLE_NAME);
        }

        protected override Type GetItemType()
        {
            return typeof(ApplicationDefinition);
        }

        protected override void OnRowInserted(RowUpdatedEventArgs e) {}
    }
}
