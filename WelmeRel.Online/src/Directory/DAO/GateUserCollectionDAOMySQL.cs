using System;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserCollectionDAOMySQL.
	/// </summary>
	public class GateUserCollectionDAOMySQL : GateUserCollectionDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; only GetItemType differs from the base.
		/// </summary>
		public GateUserCollectionDAOMySQL()
		{
        }
        /// <summary>
        /// Gets type for each single user in this collection.
        /// </summary>
        /// <returns></returns>
        protected override System.Type GetItemType()
        {
            // Each user in the collection is created as a GateUserDAOMySQL.
            return typeof(GateUserDAOMySQL);
        }

	}
}
