using System;


namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserCollectionDAOMSSQL.
	/// </summary>
	public class GateUserCollectionDAOMSSQL : GateUserCollectionDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; only GetItemType differs from the base.
		/// </summary>
		public GateUserCollectionDAOMSSQL()
		{
		}
        /// <summary>
        /// Gets type for each single user in this collection.
        /// </summary>
        /// <returns></returns>
        protected override System.Type GetItemType()
        {
            // Each user in the collection is created as a GateUserDAOMSSQL.
            return typeof(GateUserDAOMSSQL);
        }

	}
}
