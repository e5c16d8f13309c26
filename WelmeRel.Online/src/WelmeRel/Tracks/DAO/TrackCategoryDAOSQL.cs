/*
 * Loads and edits one track_category row, whose key is a string rather than an integer.
 * LoadByID(string) escapes the ID, puts it in single quotes inside a SELECT, fills the table and
 * throws TrackCategoryNotFoundException when no row comes back. The integer LoadByID and the ID
 * property both throw, so callers use the string overload and StringID instead. The other
 * properties read and write the row's columns by name.
 */
using System;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Tracks.DAO
{
	/// <summary>
	/// Data access to a single row in the track_category table.
	/// </summary>
	public abstract class TrackCategoryDAOSQL : DAOItem
	{
		private const string m_strTableName = "track_category";

        protected TrackCategoryDAOSQL() : base(m_strTableName)
		{
		}

		public override void LoadByID(int iID)
		{
			throw new NotImplementedException("track_category has a VARCHAR(16) ID");
		}

		public virtual void LoadByID(string strID)
		{
			string strSQL = "SELECT * FROM track_category WHERE track_category_id = '" + EscapeID(strID) + "'";
			this.Fill(strSQL, m_strTableName);
			if (this.IsBaseEmpty)
			{
				throw new TrackCategoryNotFoundException("TrackCategory not found for ID = " + strID);
			}
		}

		protected virtual string EscapeID(string strID)
		{
			// Null becomes an empty string, and each single quote is doubled, so the input a'b
			// becomes a''b inside the quoted literal.
			return (strID ?? string.Empty).Replace("'", "''");
		}

		#region Properties

		public override int ID
		{
			get { throw new NotImplementedException("TrackCategory has a string ID, and not integer. Use this.StringID instead");  }
		}

		public virtual string StringID
		{
			get { return GetString("track_category_id");  }
			set { SetString("track_category_id", value);  }
		}

		public virtual string Name
		{
			get { return GetString("name");  }
			set { SetString("name", value);  }
		}

		public virtual string Description
		{
			get { return GetString("description");  }
			set { SetString("description", value);  }
		}

		public virtual bool Virtual
		{
			get { return GetBool("virtual");  }
			set { SetBool("virtual", value);  }
		}

		public virtual bool Inherited
		{
			get { return GetBool("inherited");  }
			set { SetBool("inherited", value);  }
		}
		#endregion // Properties

		/// <summary>
		/// Overridden with an empty body, so the base class's row-inserted handling does not run
		/// for this table.
		/// </summary>
		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
		}

	}
}
