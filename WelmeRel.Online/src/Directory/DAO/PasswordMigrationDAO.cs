/*
 * Converts plaintext passwords in the users table into hashes. RunMigration loads every user row.
 * For each row that has no password_hash but does have a password, it stores the hash and salt
 * that Credentials produces and sets password to null. All changes are written by one Update at
 * the end, so nothing is saved if the loop throws.
 */
using System;
using System.Text;
using System.Data;
using NLog;
using Privitix.Directory;

namespace WelmeRel.Online.Directory.DAO
{
	public class PasswordMigrationDAO : Privitix.DAO.DAOItem
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public PasswordMigrationDAO()
			: base("users")
		{
		}

		public void RunMigration()
		{
			DataSet.Clear();
			Fill("SELECT * FROM users");
			int iNumRows = this.BaseTable.Rows.Count;
			int iRow = 0;

			foreach (DataRow user in this.BaseTable.Rows)
			{
				if (this.GetString("password_hash", user) == null)
				{
					string strPasswordText = this.GetString("password", user);
					if (strPasswordText != null)
					{
						string strUserName = this.GetString("username", user);
						Credentials cred = new Credentials(strUserName, strPasswordText);
						this.SetString(user, "password_hash", cred.PasswordHash);
						this.SetString(user, "password_salt", cred.PasswordSalt);
						this.SetString(user, "password", null);
					}
				}

				if (++iRow % 1000 == 0)
				{
					m_nlog.Info("{0} / {1} passwords has been migrated.", iRow, iNumRows);
				}
			}

			// Make sure end state is displayed
			if (iRow % 1000 != 0)
			{
				// Example: with 2500 rows, progress is logged at 1000 and 2000, and this line then
				// logs 2500 / 2500.
				m_nlog.Info("{0} / {0} passwords has been migrated.", iNumRows);
			}

			m_nlog.Info("Committing to database.");
			this.Update();
		}

		public override void LoadByID(int iID)
		{
			throw new NotSupportedException();
		}
	}
}
