/*
 * A tag value that adds a list of command IDs to the base tag fields and reports CommandTagWriter
 * as the business object type it stands for.
 */
using System;
using System.Xml.Serialization;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.ObjectEvent;
using Privitix.Serialization;

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Privitix.Directory
{
    [Privitix.Serialization.Serialize]
    public class CommandTag : Tag, IBORepresentation, IApplicationAwarePublisher
    {
        private List<int> m_listCommands;

        public CommandTag(int iID, string strName, string strDescription, int iApplicationID, IEnumerable<int> listCommands)
            : base(iID, strName, strDescription, iApplicationID)
        {
            // A null sequence becomes an empty list, and a non-null one is copied into a new list,
            // so later changes to the caller's sequence do not reach this tag.
            m_listCommands = listCommands == null ? new List<int>() : new List<int>(listCommands);
        }

        #region IBORepresentation Members

        public override Type RepresentingBOType
        {
            get
            {
                return typeof(CommandTagWriter);
            }
        }

        [Serialize("commandIDs")]
        public ReadOnlyCollection<int> CommandIDs
        {
            get 
            {
                // Callers get a read-only wrapper over the internal list, so they cannot add or
                // remove command IDs.
                return this.m_listCommands.AsReadOnly();
            }
        }

        #endregion
    }
}
