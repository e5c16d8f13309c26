using System.Collections.Generic;
using System.Security;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// What a ScriptEvaluator hands to the engine before each run: the objects and functions set
    /// as script globals under their aliases (built anew by their initializers on every run), and
    /// the permissions the script code runs with. The dictionaries keep the order aliases were
    /// first exposed in.
    /// </summary>
    public class Exposition
    {
        private Dictionary<string, ExposableInitializer> m_dicExposables = new Dictionary<string, ExposableInitializer>();
        private Dictionary<string, FunctionInitializer> m_dicFunctions = new Dictionary<string, FunctionInitializer>();
        private List<IPermission> m_listPermissions = new List<IPermission>();

        public Dictionary<string, ExposableInitializer> Exposables
        {
            get { return m_dicExposables; }
        }

        public Dictionary<string, FunctionInitializer> Functions
        {
            get { return m_dicFunctions; }
        }

        public List<IPermission> Permissions
        {
            get { return m_listPermissions; }
        }
    }
}
