using System;
using System.Collections.Generic;

namespace Privitix.Collections
{
    /// <summary>
    /// Two values kept together. Equal when both values are equal, so a pair can be a dictionary
    /// key; the parameterless constructor and settable properties let XmlSerializer write and
    /// read it.
    /// </summary>
    [Serializable]
    public class Pair<T0, T1>
    {
        private T0 m_first;
        private T1 m_second;

        public Pair()
        {
        }

        public Pair(T0 first, T1 second)
        {
            m_first = first;
            m_second = second;
        }

        public T0 First
        {
            get { return m_first; }
            set { m_first = value; }
        }

        public T1 Second
        {
            get { return m_second; }
            set { m_second = value; }
        }

        public override bool Equals(object obj)
        {
            Pair<T0, T1> other = obj as Pair<T0, T1>;
            if (other == null)
                return false;
            return EqualityComparer<T0>.Default.Equals(m_first, other.m_first)
                && EqualityComparer<T1>.Default.Equals(m_second, other.m_second);
        }

        public override int GetHashCode()
        {
            int iHash = EqualityComparer<T0>.Default.GetHashCode(m_first);
            return (iHash * 397) ^ EqualityComparer<T1>.Default.GetHashCode(m_second);
        }
    }
}
