using System;
using System.Collections.Generic;

namespace Privitix
{
    /// <summary>
    /// A representation of a business object.
    /// </summary>
    public interface IBORepresentation
    {
        /// <summary>
        /// Identity and display data of the represented business object.
        /// </summary>
        int ID
        {
            get;
        }

        string Name
        {
            get;
        }

        string Description
        {
            get;
        }

        /// <summary>
        /// Business object type that this instance represents.
        /// </summary>
        Type RepresentingBOType
        {
            get;
        }
    }

    /// <summary>
    /// Reads representations of business objects.
    /// </summary>
    public interface IBORepresentationReader
    {
        /// <summary>
        /// Returns representations for one application ID.
        /// </summary>
        IEnumerable<IBORepresentation> GetByApplication(int iApplicationID);
    }

    /// <summary>
    /// Reader of representations filtered by a privilege.
    /// </summary>
    public interface IBORepresentationReaderByPrivilege : IBORepresentationReader
    {
        /// <summary>
        /// Sets which privilege filters the results of GetByApplication.
        /// </summary>
        void SetPrivilegeID(int iPrivilegeID);
    }

    /// <summary>
    /// Reader of representations that tells which business object type it represents.
    /// </summary>
    public interface IBORepresentationReaderTypeProvider : IBORepresentationReader
    {
        /// <summary>
        /// Business object type that this reader returns.
        /// </summary>
        Type RepresentingBOType
        {
            get;
        }
    }
}
