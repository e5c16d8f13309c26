using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Privitix.DAO;
using Privitix.Scripting;

namespace WelmeRel.Online.Scripting.DAO
{
    /// <summary>
    /// Per-user editor state, keyed by (script type, ID within that type, user).
    /// </summary>
    public class ScriptEditorContextManagerDAOSQL : DAOBase
    {
        public ScriptEditorContextManagerDAOSQL()
            : base("script_editor_context")
        {

        }

        private void LoadAll()
        {
            Fill("SELECT * FROM " + BaseTableName);
        }

        /// <summary>
        /// The enum value is written as its numeric value, matching the int that Save stores.
        /// </summary>
        private void LoadByKeyAndUser(KeyValuePair<ScriptType, Int32> key, int iUserId)
        {
            Fill("SELECT * FROM " + BaseTableName +
                " WHERE script_type = " + ((int)key.Key).ToString("d") +
                " and id_within_type = " + key.Value.ToString() + 
                " and user_id = " + iUserId.ToString());
        }

        private void LoadByKey(KeyValuePair<ScriptType, Int32> key)
        {
            Fill("SELECT * FROM " + BaseTableName +
                " WHERE script_type = " + ((int)key.Key).ToString("d") +
                " and id_within_type = " + key.Value.ToString());
        }

        /// <summary>
        /// Load the associated editor context for a script container, and user.
        /// Returns the context if it exists, otherwise returns null.
        /// </summary>
        /// <param name="iUserId">The id of the user for whom the context should be loaded.</param>
        /// <param name="scriptContainer">The script container for whick the context should be loaded.</param>
        /// <returns>The context if it exists, otherwise null.</returns>
        public string Load(int iUserId, IScriptContainer scriptContainer)
        {
            // Returns null when no row exists for this user and container.
            LoadByKeyAndUser(scriptContainer.ScriptEditorContextKey, iUserId);

            if (!IsBaseEmpty)
            {
                return GetString("editor_context");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Save, and overwrite if exist, a editor context for an existing script container and a user.
        /// </summary>
        /// <param name="iUserId">The id of the user for which we will save the context.</param>
        /// <param name="scriptContainer">The script container for which we should save the editor context.</param>
        /// <param name="strEditorContext">The editor context we will save.</param>
        public void Save(int iUserId, IScriptContainer scriptContainer, string strEditorContext)
        {
            // The row is loaded first so Save overwrites an existing row and inserts only when
            // none exists.
            LoadByKeyAndUser(scriptContainer.ScriptEditorContextKey, iUserId);

            SetString("editor_context", strEditorContext);
            SetInteger("script_type", (int)scriptContainer.ScriptEditorContextKey.Key);
            SetInteger("id_within_type", scriptContainer.ScriptEditorContextKey.Value);
            SetInteger("user_id", iUserId);
            Update();
        }

        /// <summary>
        /// Deletes all the contexts for all connected users to a script container.
        /// </summary>
        /// <param name="scriptContainer">The ScriptContainer for which the contexts should be deleted.</param>
        public void DeleteContextsForAllUsers(IScriptContainer scriptContainer)
        {
            // Loads without a user filter, so every user's context for the container is deleted.
            LoadByKey(scriptContainer.ScriptEditorContextKey);

            foreach (DataRow dr in BaseTable.Rows)
            {
                dr.Delete();
            }
            Update();
        }
    }
}
