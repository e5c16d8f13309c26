/*
 * Reads AccumulatorInfo records for an accumulator, either all of them or those within a time
 * range, through a typed DAO.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Accumulator.DAO;

namespace WelmeRel.Online.Accumulator
{
	/// <summary>
	/// Summary description for AccumulatorInfoReader.
	/// </summary>
	public class AccumulatorInfoReader : BOReaderBase
	{
		/// <summary>
		/// Typed accessor for the DAO object
		/// </summary>
		protected virtual AccumulatorInfoReaderDAOSQL DAO
		{
			get
			{
				// Created on first access rather than in a constructor, then reused by later
				// calls.
				if (DaoBaseObject == null)
				{
					DaoBaseObject = new AccumulatorInfoReaderDAOSQL();
				}
				return (AccumulatorInfoReaderDAOSQL)DaoBaseObject;
			}
		}

		public IEnumerable<AccumulatorInfo> Get(int iAccumulatorID)
		{
			return DAO.Get(iAccumulatorID);
		}

		public IEnumerable<AccumulatorInfo> Get(int iAccumulatorID, DateTime dtFrom, DateTime dtTo)
		{
			return DAO.Get(iAccumulatorID,dtFrom, dtTo);
		}
	}
}
