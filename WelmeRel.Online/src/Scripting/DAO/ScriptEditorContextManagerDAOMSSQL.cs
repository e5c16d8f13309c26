/*
 * Inherits all script editor context storage unchanged from ScriptEditorContextManagerDAOSQL,
 * adding only a parameterless constructor.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Scripting.DAO
{
    public class ScriptEditorContextManagerDAOMSSQL : ScriptEditorContextManagerDAOSQL
    {
        public ScriptEditorContextManagerDAOMSSQL()
            : base()
        {

        }
    }
}
