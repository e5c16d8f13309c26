/*
 * Serializable value that indexes privileges by name in a dictionary, exposed as App and written
 * under the name app.
 */
using System.Collections.Generic;
using Privitix.Directory.Security;
using Privitix.Serialization;

namespace Privitix.Directory 
{
    [Serialize]
    public struct PrivilegesBag
    {
        private IDictionary<string, Privilege> m_AppPrivileges;

        public PrivilegesBag(IEnumerable<Privilege> appPrivileges) 
        {
            m_AppPrivileges = new Dictionary<string, Privilege>();
            // A null sequence leaves the dictionary empty rather than null.
            if (appPrivileges != null)
            {
                foreach (Privilege p in appPrivileges)
                {
                    // Dictionary.Add throws if two privileges share a name, so names must be
                    // unique and non-null.
                    m_AppPrivileges.Add(p.Name, p);
                }
            }
        }

        [Serialize("app")]
        public IDictionary<string, Privilege> App
        {
            get 
            {
                return m_AppPrivileges;
            }
        }
    }
}
