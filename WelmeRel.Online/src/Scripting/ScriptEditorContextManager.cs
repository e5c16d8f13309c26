using Privitix.Directory;
using Privitix.Scripting;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Scripting.DAO;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Keeps the script editor's state (cursor, folds, test values...) of a script container for
    /// the user of the current session; the editor context is opaque text written by the editor.
    /// </summary>
    public class ScriptEditorContextManager
    {
        /// <summary>
        /// The current user's editor context of the script container, or null when none is saved.
        /// </summary>
        public string Load(IScriptContainer scriptContainer)
        {
            return GateDAOFactory.GetDAOFactory().GetScriptEditorContextManagerDAO().Load(Session.CurrentSession.UserID, scriptContainer);
        }

        /// <summary>
        /// Saves (replaces) the current user's editor context of the script container.
        /// </summary>
        public void Save(IScriptContainer scriptContainer, string strEditorContext)
        {
            GateDAOFactory.GetDAOFactory().GetScriptEditorContextManagerDAO().Save(Session.CurrentSession.UserID, scriptContainer, strEditorContext);
        }

        /// <summary>
        /// Deletes the editor contexts of every user for the script container (when it is removed).
        /// </summary>
        public void DeleteContextsForAllUsers(IScriptContainer scriptContainer)
        {
            GateDAOFactory.GetDAOFactory().GetScriptEditorContextManagerDAO().DeleteContextsForAllUsers(scriptContainer);
        }
    }
}
