/*
 * Extends the script's fields dictionary with a per-name changed flag, taken from the message
 * records in the default namespace.
 */
using System.Collections.Generic;
using Privitix.Message;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Link.Scripting
{
    [TopEditorObject("fields")]
    [EditorDescription(@"Case-insensitive dictionary of current variable values")]
    public class LinkGateMessageRecordsExposable : GateMessageRecordsExposable
    {
        private Dictionary<string, bool> m_dicChanged = new Dictionary<string, bool>();

        public LinkGateMessageRecordsExposable(IEnumerable<GateMessageRecord> records)
            : base(records)
        {
            if (records != null)
            {
                foreach (GateMessageRecord r in records)
                {
                    // Names are lowercased so lookups are case-insensitive. A later record with
                    // the same name overwrites the earlier flag.
                    if (r.Field.NamespaceId == MessageNamespace.GetDefaultNamespace().ID)
                        m_dicChanged[r.Field.Name.ToLower()] = r.Unchanged == false;
                }
            }
        }

        [EditorDescription(@"False if variable value does not exist or when it is considered unmodified, otherwise true.")]
        public bool revised(string strName)
        {
            bool ret = false;
            // TryGetValue leaves false for names not in the map; a null name throws on ToLower.
            m_dicChanged.TryGetValue(strName.ToLower(), out ret);

            return ret;
        }
    }
}
