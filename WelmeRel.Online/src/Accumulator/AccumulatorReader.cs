/*
 * Reads Accumulator objects for callers such as AccumulatorManager, which loads a user's
 * non-deleted accumulators through GetByUserID. Each query goes to one AccumulatorReaderDAOSQL,
 * created lazily and kept in the base class's DaoBaseObject, so all calls on a reader share it.
 * GetAvailableTypes lists the loadable subtypes of Accumulator and wraps each in a TypeInfo that
 * creates an instance on demand.
 */
using System;
using System.Collections.Generic;
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Accumulator
{
    public class TypeInfo<T> where T : ILoadable
    {
        private LoadableType m_type;

        public TypeInfo(LoadableType type)
        {
            m_type = type;
        }

        public T Create()
        {
            // The cast throws InvalidCastException if TypeManager returns an object that is not a
            // T.
            return (T)TypeManager.Load(m_type, false);
        }
    }

    public class AccumulatorReader : BOReaderBase
    {
        public IEnumerable<TypeInfo<Accumulator>> GetAvailableTypes()
        {
            // Runs only when enumeration starts, and again on each new enumeration, since the
            // method is an iterator.
            TypeCollection types = new TypeCollection();
            types.LoadByBaseType(typeof(Accumulator));

            foreach (LoadableType type in types)
            {
                yield return new TypeInfo<Accumulator>(type);
            }
        }

        public IEnumerable<Accumulator> GetAll()
        {
            return DAO.GetAll(false);
        }

        public IEnumerable<Accumulator> GetByUserID(Int32 iUserID)
        {
            // Passing false leaves deleted accumulators out, as the two-argument overload shows.
            return DAO.GetByUserID(iUserID,false);
        }

        public IEnumerable<Accumulator> GetByUserID(Int32 iUserID, bool bIncludeDeleted)
        {
            return DAO.GetByUserID(iUserID, bIncludeDeleted);
        }

        public IEnumerable<Accumulator> GetByAccumulatorType(Int32 iAccTypeID)
        {
            return DAO.GetByAccumulatorType(iAccTypeID, false);
        }

        public Accumulator GetID(int iID)
        {
            // First() (Privitix.Collections) gives null if the DAO returns no row, so an unknown
            // ID reads as null.
            return DAO.GetID(iID).First();
        }

        public IEnumerable<AccumulatorFieldInfo> GetFieldInfo(int iUserID, IEnumerable<Int32> iAppIDs)
        {
            return DAO.GetFieldInfo(iUserID, iAppIDs);
        }

        protected virtual AccumulatorReaderDAOSQL DAO
        {
            get
            {
                // Created on first access and reused by every later call on this reader.
                if (DaoBaseObject == null)
                    DaoBaseObject = new AccumulatorReaderDAOSQL();

                return (AccumulatorReaderDAOSQL)DaoBaseObject;
            }
        }
    }
}
