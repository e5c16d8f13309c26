/*
 * Tells whether the user table exists by trying to load every user and treating any exception as
 * its absence.
 */
using System;
using System.Data.SqlClient;
using Privitix.Directory;

namespace Privitix.Install.DB
{
	public class DBViewer
	{
		public DBViewer()
		{
		}

        /// <summary>
        /// An exception from LoadAll, whatever its cause, makes this false; the whole user
        /// collection is loaded each time the property is read.
        /// </summary>
        public bool UserTableExists
        {
            get
            {
                bool bReturn = true;
                try
                {
                    UserCollection col = new UserCollection();
                    col.LoadAll();
                }
                catch (Exception)
                {
                    bReturn = false;
                }
                return bReturn;
            }
        }
	}
}
