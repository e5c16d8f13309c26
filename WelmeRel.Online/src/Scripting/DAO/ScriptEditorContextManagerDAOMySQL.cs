/*
 * Inherits all script editor context storage unchanged from ScriptEditorContextManagerDAOSQL,
 * adding only a parameterless constructor.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Scripting.DAO
{
    public class ScriptEditorContextManagerDAOMySQL : ScriptEditorContextManagerDAOSQL
    {
        public ScriptEditorContextManagerDAOMySQL()
            : base()
        {

        }
    }
}
