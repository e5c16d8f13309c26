/*
 * Wraps a System.Xml node for scripts, exposing DOM-style read properties, child listing,
 * appending and XPath queries. Nodes returned to scripts go through the shared
 * XmlExposableResolver, which picks the wrapper for each XmlNode, and every wrapper built here
 * receives that same resolver. Equality and hashing follow the wrapped node, so two wrappers of
 * one node compare equal.
 */
using System;
using System.Xml;


namespace WelmeRel.Online.Scripting
{
    public abstract class XmlNodeExposable : Exposable
    {
        XmlNode m_xmlNode = null;
        XmlExposableResolver m_resolver = null;

        public XmlNodeExposable(XmlNode xmlNode, XmlExposableResolver resolver)
        {
            if (xmlNode == null)
                throw new ArgumentNullException("xmlNode");

            if (resolver == null)
                throw new ArgumentNullException("resolver");

            m_xmlNode = xmlNode;
            m_resolver = resolver;
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected XmlExposableResolver GetResolver()
        {
            return m_resolver;
        }

        [System.Diagnostics.DebuggerStepThrough]
        internal XmlNode GetUnderlyingNode()
        {
            return m_xmlNode;
        }

        /// <summary>
        /// Compares the wrapped node against the argument, or against the node wrapped by the
        /// argument, so a wrapper equals its raw XmlNode and any wrapper around that node.
        /// </summary>
        public override bool Equals(object obj)
        {
            XmlNodeExposable other = obj as XmlNodeExposable;
            if (other != null)
                return m_xmlNode.Equals(other.GetUnderlyingNode());

            return m_xmlNode.Equals(obj);
        }

        /// <summary>
        /// Hashes the wrapped node so wrappers that Equals treats as equal land in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return m_xmlNode.GetHashCode();
        }

        [EditorDescription("The name of this node.")]
        public string nodeName
        {
            get { return m_xmlNode.Name; }
        }

        [EditorDescription("The value of this node.")]
        public string nodeValue
        {
            get { return m_xmlNode.Value; }
        }

        [EditorDescription("A code representing the type of the underlying object.")]
        public int nodeType
        {
            // The XmlNodeType enum value as a number, e.g. 1 for an element and 3 for a text node.
            get { return (int)m_xmlNode.NodeType; }
        }

        [EditorDescription("A type name representing the type of the underlying object.")]
        public string nodeTypeName
        {
            get { return m_xmlNode.NodeType.ToString(); }
        }

        [EditorDescription("Returns whether this node has any children.")]
        public bool hasChildNodes
        {
            get { return m_xmlNode.HasChildNodes; }
        }

        [EditorDescription("A NodeList that contains all children of this node. If there are no children, this is a NodeList containing no nodes.")]
        public XmlNodeListExposable childNodes
        {
            get
            {
                // Each read builds a new list wrapper over the live ChildNodes collection, so
                // later changes to the children show through it.
                return new XmlNodeListExposable(m_xmlNode.ChildNodes, GetResolver());
            }
        }

        [EditorDescription("Adds the specified node to the end of the list of child nodes, of this node.")]
        public XmlNodeExposable appendChild(XmlNodeExposable nodeExposable)
        {
            // XmlNode.AppendChild moves a node that already sits in the tree and throws if it
            // belongs to another document. The same wrapper is returned for chaining.
            m_xmlNode.AppendChild(nodeExposable.GetUnderlyingNode());

            return nodeExposable;
        }

        [EditorDescription("Gets the concatenated values of the node and all its child nodes.")]
        public string innerText
        {
            get { return m_xmlNode.InnerText; }
        }

        [EditorDescription("Selects a list of nodes matching the XPath expression.")]
        public XmlNodeListExposable selectNodes(string strXPath)
        {
            XmlNodeList nodes = m_xmlNode.SelectNodes(strXPath);
            // A null result from SelectNodes becomes null for the script instead of an empty list.
            if (nodes != null)
                return new XmlNodeListExposable(nodes, GetResolver());

            return null;
        }

        [EditorDescription("Selects the first node that matches the XPath expression.")]
        public XmlNodeExposable selectSingleNode(string strXPath)
        {
            XmlNode node = m_xmlNode.SelectSingleNode(strXPath);
            // The match is passed through the resolver, so the script gets whatever wrapper type
            // it assigns to that node; no match gives null.
            if (node != null)
                return GetResolver().GetExposable(node);

            return null;
        }
    }
}
