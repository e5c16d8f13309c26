using System;
using System.Collections.Generic;

using Privitix.Directory.Security.DAO;

namespace Privitix.Directory.Security
{
	/// <summary>
	/// Reads roles through the SQL DAO; every query here goes to the database and nothing is
	/// cached.
	/// </summary>
	public class RoleTagReader : Privitix.DAO.BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
	{
		public RoleTagReader()
		{
			this.DaoBaseObject = new RoleTagReaderDAOSQL();
		}

		protected RoleTagReaderDAOSQL DAO { get { return (RoleTagReaderDAOSQL)this.DaoBaseObject; } }

        /// <summary>
        /// Gets all roles in the supplied application, except for reader only roles
        /// </summary>
        /// <param name="iApplicationID">The application to search in</param>
        /// <returns>all roles for the application, except for reader only roles</returns>
        public IEnumerable<RoleTag> GetRolesForEditUsers(int iApplicationID)
        {
            return DAO.GetRolesForEditUsers(iApplicationID);
        }

        /// <summary>
        /// Gets all roles in the supplied application, except for reader only roles and roles the supplied session can't edit
        /// </summary>
        /// <param name="iApplicationID">The application to search in</param>
        /// <param name="session">The session to find editable roles for</param>
        /// <returns>all roles for the application, except for reader only roles and roles the supplied session can't edit</returns>
        public IEnumerable<RoleTag> GetRolesBySession(int iApplicationID, Session session)
        {
            AuthorizedReader<RoleTag> authorizedReader = new AuthorizedReader<RoleTag>();
            // Keeps only roles the session may act on with the "_EditUsers" privilege.
            return authorizedReader.Read(GetRolesForEditUsers(iApplicationID), session, "_EditUsers");
        }

        /// <summary>
        /// Gets all TypeIDs for RoleTagWriters that relates to the vehicle tracker
        /// </summary>
        /// <returns>A list of TypeIDs</returns>
        public IEnumerable<int> GetRoleTagWriterTypeIDsForVehicleTracker()
        {
            return DAO.GetRoleTagWriterTypeIDsForVehicleTracker();
        }

        /// <summary>
        /// Gets all roles except the special ones meant only for users
        /// </summary>
        /// <param name="iApplicationID">The id of the application to search in</param>
        /// <returns>All roles in the supplied application except the special ones</returns>
        public IEnumerable<RoleTag> GetByApplicationExcludingUsers(int iApplicationID)
        {
            return DAO.GetByApplicationExcludingUsers(iApplicationID);
        }

        /// <summary>
        /// Returns a list of all available roles from the DB, except for the _Master role.
        /// </summary>
        public IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            // Drops the "_Master" role and widens the result to IBORepresentation for the reader
            // interface.
            foreach (RoleTag role in GetByApplication(iApplicationID, false))
                yield return role;
        }

        /// <summary>
        /// Returns a list of all available roles from the DB.
        /// </summary>
        /// <param name="bIncludeMaster">Flag whether to include _Master role.</param>
        public IEnumerable<RoleTag> GetByApplication(int iApplicationID, bool bIncludeMaster)
        {
            // Every call re-enumerates the DAO result, so iterating twice queries twice.
            foreach (RoleTag role in GetRolesForEditUsers(iApplicationID))
            {
                // The match is case-insensitive, so "_master" is skipped too.
                if (!bIncludeMaster && string.Compare(role.Name, "_Master", StringComparison.InvariantCultureIgnoreCase) == 0)
                    continue;
                yield return role;
            }
        }

        #region IBORepresentationReaderTypeProvider Members

        /// <summary>
        /// <see cref="IBORepresentationReaderTypeProvider.RepresentingBOType"/>
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof(RoleTagWriter); }
        }

        #endregion
    }
}
