/*
 * Presents an XmlNodeList to scripts as an indexable, countable and enumerable collection whose
 * items are turned into wrappers by the XmlExposableResolver at the moment they are read, not when
 * the list is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;


namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Adapts the node list's enumerator so foreach yields resolver-produced wrappers; moving and
    /// resetting are delegated unchanged.
    /// </summary>
    class XmlNodeListEnumerator : System.Collections.IEnumerator
    {
        private XmlExposableResolver m_resolver = null;
        private IEnumerator m_enumerator = null;

        public XmlNodeListEnumerator(XmlNodeList nodeList, XmlExposableResolver resolver)
        {
            if (nodeList == null)
                throw new System.ArgumentNullException("nodeList");

            if (resolver == null)
                throw new System.ArgumentNullException("resolver");

            m_enumerator = nodeList.GetEnumerator();
            m_resolver = resolver;
        }

        public object Current
        {
            // A new GetExposable call is made on every read of Current, so repeated reads go back
            // to the resolver each time.
            get { return m_resolver.GetExposable((XmlNode)m_enumerator.Current); }
        }

        public bool MoveNext()
        {
            return m_enumerator.MoveNext();
        }

        public void Reset()
        {
            m_enumerator.Reset();
        }
    }

    public class XmlNodeListExposable : Exposable, IEnumerable
    {
        private XmlExposableResolver m_resolver = null;
        private XmlNodeList m_nodeList = null;

        public XmlNodeListExposable(XmlNodeList nodeList, XmlExposableResolver resolver)
        {
            if (nodeList == null)
                throw new System.ArgumentNullException("nodeList");

            if (resolver == null)
                throw new System.ArgumentNullException("resolver");

            m_nodeList = nodeList;
            m_resolver = resolver;
        }

        [HiddenFromEditor]
        public IEnumerator GetEnumerator()
        {
            return new XmlNodeListEnumerator(m_nodeList, m_resolver);
        }

        [EditorDescription("Returns the item from the specified position.")]
        public XmlNodeExposable this[int i]
        {
            // Index i is passed straight to XmlNodeList.Item, which returns null past the end of
            // the list, and that result goes to the resolver unchanged.
            get { return m_resolver.GetExposable(m_nodeList.Item(i)); }
        }

        [EditorDescription("The number of nodes in the list. The range of valid child node indices is 0 to length-1 inclusive.")]
        public int length
        {
            get { return m_nodeList.Count; }
        }
    }
}
