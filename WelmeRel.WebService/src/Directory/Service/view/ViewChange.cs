/*
 * Describes a change to a view as two serialized sequences. Entries that enter are carried as full
 * GateUserBag objects, while entries that leave are carried only as integers.
 */
using System.Collections.Generic;
using WelmeRel.Online;

namespace WelmeRel.Directory.Service.view
{
    [Privitix.Serialization.Serialize]
    public class ViewChange
    {
        IEnumerable<WelmeRel.Online.Directory.GateUserBag> m_enter;
        [Privitix.Serialization.Serialize]
        public IEnumerable<WelmeRel.Online.Directory.GateUserBag> Enter
        {
            get
            {
                return this.m_enter;
            }
            set
            {
                this.m_enter = value;
            }
        }

        IEnumerable<int> m_leave;
        [Privitix.Serialization.Serialize]
        public IEnumerable<int> Leave
        {
            get
            {
                return this.m_leave;
            }
            set
            {
                this.m_leave = value;
            }
        }

    }
}
