/*
 * Links referrer rows to one group. On top of the referrer list from ReferrersDAOSQL, it keeps a
 * group_referrer child table tied to the referrer table by ref_id, and it remembers which group
 * was last loaded. NewAllowedReferrerSite uses that group id to add the link row for a newly added
 * referrer.
 */
using System;
using Privitix.DAO;
using System.Data;
using Privitix.Directory.DAO;
using Privitix.Threading;

namespace Privitix.Directory.DAO
{
    public class GroupReferrersDAOMySQL : GroupReferrersDAOSQL
    {
        public GroupReferrersDAOMySQL() { }
    }
    public class GroupReferrersDAOMSSQL : GroupReferrersDAOSQL
    {
        public GroupReferrersDAOMSSQL() { }
    }
    public abstract class GroupReferrersDAOSQL : ReferrersDAOSQL
    {
        private const string m_strTableName = "group_referrer";
        private const string m_strRelationName = "group_referrer_rel";
        /// <summary>
        /// Stays -1 until a load sets it; only a positive value lets new referrers be linked.
        /// </summary>
        private int m_iGroupId = -1;

        public GroupReferrersDAOSQL()
        {
            AddTable(m_strTableName);
            // With the constraints a DataRelation creates by default, a change to a referrer's
            // ref_id cascades to its linked rows, so a link created with a temporary ID follows
            // any later change of the referrer's ID.
            DataRelation drel = new DataRelation(m_strRelationName, BaseTable.Columns["ref_id"], DataSet.Tables[m_strTableName].Columns["ref_id"]);
            DataSet.Relations.Add(drel);
        }

        protected override void NewAllowedReferrerSite(int iTmpID)
        {
            if (m_iGroupId > 0) {
                DataRow newRow = DataSet.Tables[m_strTableName].NewRow();
                newRow["ref_id"] = iTmpID;
                newRow["group_id"] = m_iGroupId;
                DataSet.Tables[m_strTableName].Rows.Add(newRow);
            } else {
                // Rejects every pending change in the referrer table, not only the new row, before
                // throwing.
                BaseTable.RejectChanges();
                throw new InvalidOperationException("No group_referrer table was loaded. Use LoadById");
            }
        }
        public void LoadGroupId(int iGroupId)
        {
            // Link rows of a previously loaded group are cleared first; this method loads
            // referrers only and records the group id even when none are found.
            BaseTable.ChildRelations[m_strRelationName].ChildTable.Clear();
            string strSQL = "SELECT * FROM referrer r JOIN group_referrer gr ON gr.ref_id = r.ref_id WHERE gr.group_id = " + iGroupId;
            this.Fill(strSQL, "referrer");
            m_iGroupId = iGroupId;
        }
        public void LoadGroupNameAndApplication(string strGroupName, int iAppId)
        {
            BaseTable.ChildRelations[m_strRelationName].ChildTable.Clear();
            string strSQL = "SELECT r.* FROM referrer r JOIN group_referrer gr ON gr.ref_id = r.ref_id JOIN groups g ON g.group_id = gr.group_id WHERE g.group_name = '" + EscapeString(strGroupName) + "' AND g.application_id = " + iAppId;
            this.Fill(strSQL, "referrer");
            // If no referrer matches, no link rows are loaded and the remembered group id keeps
            // its previous value.
            if (!IsBaseEmpty) {
                // Helaas måste jag hämta den mha denna länk, annars vet jag inte vad
                // gruppens namn och application är... Tråkigt med dubbla SQL anrop men oh well...
                strSQL = "SELECT gr.* FROM group_referrer gr JOIN groups g ON g.group_id = gr.group_id WHERE g.group_name = '" + EscapeString(strGroupName) + "' AND g.application_id = " + iAppId;
                this.Fill(strSQL, m_strTableName);
                m_iGroupId = GetInteger("group_id", BaseTable.ChildRelations[m_strRelationName].ChildTable.Rows[0]);
            }
        }
    } // class

} // namespace
