using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net.DAO;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Reads the installed listeners (table listener joined with loadable_type) as loadable types
    /// and instances; the instance ID of each is its listener_id.
    /// </summary>
    public class ListenerReader : TypeInstanceReader
    {
        public ListenerReader()
            : base()
        {
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetListenerReaderDAO();
        }

        /// <summary>
        /// True reads only the enabled listeners; false reads them all.
        /// </summary>
        public void LoadEnabled(bool bEnabled)
        {
            ((ListenerReaderDAOSQL)DaoBaseObject).LoadEnabled(bEnabled);
        }

        protected override int GetInstanceID(Dictionary<string, object> dicArguments)
        {
            return (int)dicArguments["listener_id"];
        }
    }
}
