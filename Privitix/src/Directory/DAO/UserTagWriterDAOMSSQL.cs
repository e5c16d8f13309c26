/*
 * Deletes a user tag's gate_view_tags rows along with the tag. Remove records the tag id before
 * the base removal, and Update sends the extra DELETE when the row is marked deleted, so Remove
 * must come before Update. OnLoaded clears the recorded id.
 */
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
    public class UserTagWriterDAOMSSQL : UserTagWriterDAOSQL
    {
        int m_iRemovedID = 0;

        public UserTagWriterDAOMSSQL()
        {
        }

        protected override void OnLoaded(string strTableName)
        {
            m_iRemovedID = 0;
            base.OnLoaded(strTableName);
        }

        public override void Remove()
        {
            m_iRemovedID = this.ID;
            base.Remove();
        }

        public override void Update()
        {
            if (IsBaseDataRowDeleted)
            {
                ExecuteNonQuery("DELETE FROM gate_view_tags WHERE tag_id = " + m_iRemovedID);
            }
            base.Update();
        }
    }
}
