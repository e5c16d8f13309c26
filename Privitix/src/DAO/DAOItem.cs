using System;
using System.Data;
using Privitix.Configuration;

namespace Privitix.DAO
{
	public abstract class DAOItem : DAOBase
	{
		private int m_iRemovedID = 0;// Stores the ID when an object is deleted

		#region Constructors
		public DAOItem(string strBaseTableName)
			: base(strBaseTableName)
		{
		}

		public DAOItem(string strBaseTableName, bool bPooledDAO)
			: base(strBaseTableName, bPooledDAO)
		{
		}

		public DAOItem(string strBaseTableName, PoolingMode pMode)
			: base(strBaseTableName, pMode)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Returns 0 for a new object, the remembered ID for a removed pooled object, and otherwise
		/// the first column of the base row converted to int.
		/// </summary>
		public virtual int ID
		{
			get
			{
				int iID = 0;
				if (IsBaseNew && m_iRemovedID == 0)
				{
					// This object might have been loaded from the pool and subsequently removed
					// in which case the base data row will be marked as deleted.
				}
				else if (m_iRemovedID != 0)
				{
					// This object was loaded from the poll, subsequently removed and IsBaseNew was toggled
					// to return true.
					iID = m_iRemovedID;
				}
				else
				{
					// Standard handling. This object wasn't received from the pool, so it should be OK to get the
					// ID from the DB row
					iID = Convert.ToInt32(FirstValue);
				}
				return iID;
			}
		}

		public virtual string BOType
		{
			get { return GetString("bo_type"); }
			set { SetString("bo_type", value); }
		}
		#endregion

		#region Delegates & Events
		public delegate void UpdatedEventHandler(bool bIsNew);
		public event UpdatedEventHandler Updated;
		#endregion

		#region Methods
		public override void Update()
		{
			// Read before base.Update() because a successful update is expected to clear the new
			// state, and handlers need to know whether this was an insert.
			bool bIsNew = this.IsBaseNew;

			base.Update();

			if (Updated != null)
				Updated(bIsNew);
		}

		public virtual void Remove()
		{
			if (this.IsBaseNew)
				throw new IsNewException("Object not in database, cannot be removed.");

			// The ID is kept before the row is deleted, because reading the first value of a
			// deleted row would fail; a failure here is ignored and leaves the stored ID as it
			// was.
			try { m_iRemovedID = ID; }
			catch (Exception ) { }

			bool bRemove = true;
			// With pooling, PooledRemove decides whether the local row is also marked deleted.
			if (PoolingEnabled)
			{
				bRemove = PooledRemove();
			}
			if (bRemove)
				BaseDataRow.Delete();
		}

		public virtual bool IsBaseDataRowDeleted
		{
			get
			{
				// Always false while pooling is enabled, even if the row was deleted.
				return (!PoolingEnabled && BaseDataRow.RowState.Equals(DataRowState.Deleted));
			}
		}
		#endregion

		#region Abstract methods
		public abstract void LoadByID(int iID);
		#endregion
	}
}
