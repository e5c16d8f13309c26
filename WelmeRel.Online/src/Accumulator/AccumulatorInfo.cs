using System;
using Privitix.DAO;
using WelmeRel.Online.Accumulator.DAO;

namespace WelmeRel.Online.Accumulator 
{
	/// <summary>
	/// Summary description for AccumulatorInfo.
	/// </summary>
	public class AccumulatorInfo:BOItem
	{
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public AccumulatorInfo():base()
		{
			SetDaoObject(new AccumulatorInfoWriterDAOSQL());
		}
		#endregion

		#region Properties
		/// <summary>
		/// ID property
		/// </summary>
		public int ID
		{
			// The properties pass straight through to the DAO, so a value set here is what gets
			// saved.
			get{return DAO.ID;}
			set{DAO.ID = value;}
		}
		#region MinTimestamp
		/// <summary>
		/// Gets or sets the first timestamp this accumulatorinfo spans from
		/// </summary>
		public DateTime MinTimestamp
		{
			get { return DAO.MinTimestamp; }
			set { DAO.MinTimestamp = value; }
		}
		#endregion
		#region MaxTimestamp
		/// <summary>
		/// Gets or sets the latest timestamp this accumulatorinfo spans to
		/// </summary>
		public DateTime MaxTimestamp
		{
			get { return DAO.MaxTimestamp; }
			set { DAO.MaxTimestamp = value; }
		}
		#endregion

		protected virtual AccumulatorInfoWriterDAOSQL DAO
		{
			get{return (AccumulatorInfoWriterDAOSQL)this.DaoBaseObject;}
		}
		#endregion
	}
}
