using System;
using System.Threading;

namespace Privitix.DAO
{
	/// <summary>
	/// DAORoundTrip keeps an overview over current DB activity
	/// </summary>
	internal class DAORoundTrip
	{
		#region Members
		private	DateTime		_dtStarted;

		/// <summary>
		/// If the pool has already assigned a connection, this
		/// member will keep track of it.
		/// </summary>
		private	DAOConnector	_daoConn			=	null;
		private int				_iThreadID			=	0;
		private DAOFactory.PoolID	_poolID				=	DAOFactory.PoolID.Default;
		private DAOPool			_daoPool			=	null;

		/// <summary>
		/// Used by DAO internally.
		/// Gets or sets the method name. This property will be set from inside DAO.
		/// </summary>
		/// <value>The method.</value>
		private string			_strMethod			=	null;

		/// <summary>
		/// bLegacyRoundTrip indicates whether we should log this db activity or not.
		/// </summary>
		private	bool			_bLegacyRoundTrip	=	false;

		#endregion

		#region Constructor
		/// <summary>
		/// Captures the start time and calling thread at construction, so StartTime and ThreadID
		/// describe when and where the round trip began, not when a connection was assigned.
		/// </summary>
		public DAORoundTrip(DAOFactory.PoolID poolID)
		{
			_dtStarted	=	DateTime.UtcNow;
			_poolID		=	poolID;
			_iThreadID	=	Thread.CurrentThread.ManagedThreadId;

			// The default pool is taken directly; any other ID is matched by a linear scan of
			// AllPools, and the first pool with an equal PoolID wins.
			if(poolID == DAOFactory.PoolID.Default)
				_daoPool = DAOPool.DefaultPool;
			else
			{
				foreach(DAOPool pool in DAOPool.AllPools)
				{
					if(pool.PoolID == poolID)
					{
						_daoPool = pool;
						break;
					}
				}
			}

			// The constructor never leaves _daoPool null, so Pool can be used without a null check
			// once construction succeeds.
			if(_daoPool == null)
				throw new InvalidOperationException("Pool not found" + poolID);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the method name. This property is used internally.
		/// </summary>
		/// <value>The method.</value>
		public string Method
		{
			get { return _strMethod;	}
			set { _strMethod	=	value;	}
		}

		/// <summary>
		/// DAOConnector is the connection assigned by the Pool
		/// use by the DAO. This Property will be set by the Internals
		/// of the DAO.
		/// </summary>
		/// <value>The DAO connector.</value>
		public DAOConnector DAOConnector
		{
			get { return _daoConn; }
			// Set by the DAO internals once the pool hands out a connection; it stays null until
			// then.
			set { _daoConn = value; }
		}

		/// <summary>
		/// Connection Pool Identifier of the pool from which the 
		/// connection was 
		/// </summary>
		public DAOFactory.PoolID PoolID
		{
			get { return _poolID; }
		}

		public DAOPool Pool
		{
			get { return _daoPool; }
		}

		/// <summary>
		/// The time when this object was instansiated.
		/// </summary>
		/// <value></value>
		public DateTime StartTime
		{
			get
			{
				return _dtStarted;
			}
		}

		/// <summary>
		/// The .NET Thread ID assigned when this object was instansiated
		/// </summary>
		/// <value>The thread ID.</value>
		public int ThreadID
		{
			get
			{
				return _iThreadID;
			}
		}


		public bool LegacyRoundTrip
		{
			get { return _bLegacyRoundTrip; }
			set { _bLegacyRoundTrip = value; }
		}
		#endregion
	}
}
