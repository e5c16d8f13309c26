using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using NLog;
using Jint.Native.Array;
using Privitix.Collections;

namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Manages <see cref="Accumulator"/> objects.
    /// </summary>
    public class AccumulatorManager
    {
        /// <summary>
        /// Shared by every manager instance, so all per-connection managers log under one class
        /// logger.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// the <see cref="GateUser"/>s ID.
        /// </summary>
        private int m_iUserID;
        private ReadOnlyList<Accumulator> m_accumulators;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccumulatorManager"/> class.
        /// </summary>
        public AccumulatorManager()
        {
        }

        /// <summary>
        /// Null until LoadByUserID has run; Start, Stop, Refresh and GetAccumulator all read
        /// through this property and need a prior load.
        /// </summary>
        public virtual Privitix.Collections.IReadOnlyList<Accumulator> Accumulators
		{
			get { return m_accumulators; }
		}

        /// <summary>
        /// Loads all <see cref="Accumulator"/>s for a user.
        /// </summary>
        /// <param name="iUserID">the <see cref="GateUser"/>s ID. </param>
        public virtual void LoadByUserID(int iUserID)
        {
            m_iUserID = iUserID;
            AccumulatorReader r = new AccumulatorReader();
            m_accumulators = new ReadOnlyList<Accumulator>(r.GetByUserID(iUserID));
        }

        /// <summary>
        /// Starts all <see cref="Accumulator"/>s on the <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection">the <see cref="NmeaConnection"/> object. </param>
        public void Start(NmeaConnection connection)
        {
            // Each accumulator is started in its own try block, so one that throws is logged and
            // the rest still start.
            foreach (Accumulator acc in Accumulators)
            {
                try
                {
                    acc.Start(this, connection);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(string.Format("Could not start Accumulator: {0}", acc), ex);
                }
            }
        }

        /// <summary>
        /// Stops all <see cref="Accumulator"/>s on the <paramref name="connection"/>.
        /// </summary>
        /// <param name="connection">the <see cref="NmeaConnection"/> object. </param>
        public void Stop(NmeaConnection connection)
        {
            // As with Start, one accumulator failing to stop is logged and does not keep the
            // others running.
            foreach (Accumulator acc in Accumulators)
            {
                try
                {
                    acc.Stop(this, connection);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(string.Format("Could not stop Accumulator: {0}", acc), ex);
                }
            }
        }

        /// <summary>
        /// Reloads and restarts the <see cref="Accumulator"/> with the ID <paramref name="iAccID"/>.
        /// </summary>
        /// <param name="conn">the <see cref="NmeaConnection"/> connection. </param>
        /// <param name="iAccID">the <see cref="Accumulator"/> Id</param>
        public void Refresh(NmeaConnection conn, int iAccID)
        {
            // An ID not loaded for this user is ignored silently, with no exception.
            Accumulator acc = Accumulators.Find(delegate(Accumulator p) { return p.ID == iAccID; });

            if (acc != null)
            {
                // Stop comes before the reload so the instance is detached from the connection
                // before its state is replaced. Start then reattaches it with the new settings.
                // Unlike Start and Stop, an exception here is not caught and reaches the caller.
                acc.Stop(this, conn);
                acc.LoadByID(iAccID);
                acc.Start(this, conn);
            }
        }
        
        /// <summary>
        /// Gets the <see cref="Accumulator"/> with the type <paramref name="iAccumulatorTypeID"/>.
        /// </summary>
        /// <param name="iAccumulatorTypeID">the <see cref="AccumulatorType"/> Id.</param>
        /// <returns>the matching <see cref="Accumulator"/>, or <c>null</c> if none is found.</returns>
        public virtual Accumulator GetAccumulator(int iAccumulatorTypeID)
        {
			// Returns the first match only, so if a user has two accumulators of one type, only
			// one is reachable here.
			return Accumulators.Find(acc => { return acc.AccumulatorTypeID == iAccumulatorTypeID; });
	    }
	}
}
