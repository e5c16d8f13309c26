/*
 * Read-only form of one workspace row, built by the reader DAO through the public constructor and
 * marked for serialization as "workspace". The properties expose the stored values, and
 * RepresentingBOType names WorkspaceWriter as the editable counterpart.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Web.UI.Workspace
{
    [ Serialize("workspace") ]
    public class Workspace : IBORepresentation
    {
        int m_iID;
        string m_strName;
        string m_strState;
        bool m_bShared;
        int m_iOwnerID;
        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        private Workspace(){}
        public Workspace( int iID, String strName
            , String strState
            , bool bShared
            , int iOwnerID
            )
        {
            m_iID = iID;
            m_strName = strName;
            m_strState = strState;
            m_bShared = bShared;
            m_iOwnerID = iOwnerID;
        }

        [Serialize(Name = "id")]
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize(Name = "name")]
        public String Name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// Returns the name, since no separate description is stored; unlike its neighbours it has
        /// no Serialize attribute.
        /// </summary>
        public String Description
        {
            get { return m_strName; }
        }
        [Serialize(Name = "state")]
        public String State
        {
            get { return m_strState; }
        }
        [Serialize(Name = "shared")]
        public bool Shared
        {
            get { return m_bShared; }
        }
        [Serialize("ownerId")]
        public int OwnerID
        {
            get { return m_iOwnerID; }
        }


        #region IBORepresentation Members

        /// <summary>
        /// Points to the editable writer type that corresponds to this read form.
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof(Privitix.Web.UI.Workspace.WorkspaceWriter); }
        }

        #endregion
    }
}
