/*
 * Holds one deployment step (a name, a description and a list of DeployOperationParameter objects)
 * and moves it to and from XML through Export and Import, which use the same DeployStep, Name,
 * Description and Parameters element layout. Clone gives a deep copy. Equals compares the name,
 * the description and the parameters as an unordered multiset. ToDeployOperation uses the Name to
 * pick the matching DeployOperation implementation among the loadable types derived from
 * DeployOperation.
 */
using static Privitix.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.Xml;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Bag object, ONLY to be used as parts of the deployment recipe, and ONLY in association withl DeploySteps.
    /// </summary>
    [Serialize()]
    public class DeployStepBag : IImportable, IExportable
    {
        string m_strName = null;
        /// <summary>
        /// Starts as an empty list, so Import can append to it directly. The three-argument
        /// constructor replaces it with the caller's list, which may be null.
        /// </summary>
        List<DeployOperationParameter> m_lstParameters = new List<DeployOperationParameter>();
        string m_strDescription = null;

        public DeployStepBag()
        {
        }

        public DeployStepBag(string strName, string strDescription,
            List<DeployOperationParameter> lstParameters)
        {
            // The parameter list reference is stored as is, not copied, so later changes to the
            // caller's list show up in this bag. Use Clone to get an independent copy.
            m_strName = strName;
            m_strDescription = strDescription;
            m_lstParameters = lstParameters;
        }

        [Serialize()]
        public string Name
        {
            get { return m_strName; }
            private set { m_strName = value; }
        }

        [Serialize]
        public string Description
        {
            get { return m_strDescription; }
            private set { m_strDescription = value; }
        }

        [Serialize()]
        public List<DeployOperationParameter> Parameters
        {
            get
            {
                return m_lstParameters;
            }
            private set
            {
                m_lstParameters = value;
            }
        }


        /// <summary>
        /// Create a copy this instance.
        /// </summary>
        /// <returns>A new instance with the same content and type.</returns>
        public DeployStepBag Clone()
        {
            // A null list stays null in the copy. Otherwise each parameter is cloned one by one,
            // so the copy shares no parameter objects with this bag.
            List<DeployOperationParameter> lstBuilderParameters = null;
            if (Parameters != null)
            {
                lstBuilderParameters = new List<DeployOperationParameter>();
                foreach (DeployOperationParameter dosp in Parameters)
                {
                    lstBuilderParameters.Add(dosp.Clone());
                }
            }

            string strBuilderName = null;
            // Builds a separate string instance with the same characters. A null name stays null.
            if (Name != null)
                strBuilderName = new string(Name.ToCharArray());

            string strBuilderDescription = null;
            if (Description != null)
                strBuilderDescription = new string(Description.ToCharArray());

            return new DeployStepBag(strBuilderName, strBuilderDescription,
                lstBuilderParameters);
        }


        public override int GetHashCode()
        {
            // Null fields contribute 0. XOR ignores order, so parameters [a, b] and [b, a] hash
            // the same, which agrees with SameParameters. Two equal parameters cancel out, so [p,
            // p] hashes like an empty list. Equals still separates those cases by content.
            int iHashCode = m_strName != null ? m_strName.GetHashCode() : 0;
            iHashCode = m_strDescription != null ? iHashCode ^ m_strDescription.GetHashCode() : iHashCode ^ 0;
            if (Parameters != null)
            {
                foreach (DeployOperationParameter dosp in Parameters)
                {
                    iHashCode = iHashCode ^ dosp.GetHashCode();
                }
            }
            else
            {
                iHashCode = iHashCode ^ 0;
            }
            return iHashCode;
        }

        public override bool Equals(object obj)
        {
            bool blnMatch = false;
            DeployStepBag blDeployStepBag = obj as DeployStepBag;
            // The hash comparison is a quick reject. Bags with equal content always have equal
            // hashes, because the XOR combination ignores order, so the later content checks
            // decide the result.
            if (blDeployStepBag != null)
                blnMatch = GetHashCode() == blDeployStepBag.GetHashCode()
                    && string.Equals(m_strName, blDeployStepBag.m_strName)
                    && string.Equals(m_strDescription, blDeployStepBag.m_strDescription)
                    && SameParameters(Parameters, blDeployStepBag.Parameters);

            return blnMatch;
        }

        /// <summary>
        /// Compares two parameter lists regardless of order, counting duplicates. A null list counts as empty.
        /// </summary>
        private static bool SameParameters(List<DeployOperationParameter> lstA, List<DeployOperationParameter> lstB)
        {
            // Works on a copy so that removing matched items never changes the other bag's list.
            // Remove relies on DeployOperationParameter.Equals.
            List<DeployOperationParameter> lstRemaining = lstB != null
                ? new List<DeployOperationParameter>(lstB)
                : new List<DeployOperationParameter>();
            if (lstA != null)
            {
                foreach (DeployOperationParameter dosp in lstA)
                {
                    // Removes one match per item, so duplicates are counted. For A = [x, x, y] and
                    // B = [x, y, y], the first x removes B's x, and the second x finds no match,
                    // so the result is false.
                    if (!lstRemaining.Remove(dosp))
                        return false;
                }
            }
            // Anything left over means B held parameters that A lacks.
            return lstRemaining.Count == 0;
        }


        /// <summary>
        /// Converts this bag to a DeployOperation object.
        /// </summary>
        /// <returns>Returns a new instance of the DeployOperation object type that
        /// has a property Name corresponding to this Name property.</returns>
        public DeployOperation ToDeployOperation()
        {
            DeployOperation dolStepOperation = null;
            TypeCollection tpeccolLoaded = new TypeCollection();
            // Collects every type deriving from DeployOperation. Each one is then instantiated in
            // turn until one reports a matching Name. Types after the first match are never
            // loaded.
            tpeccolLoaded.LoadByBaseType(typeof(DeployOperation));
            foreach (LoadableType tpeOperation in tpeccolLoaded)
            {
                DeployOperation dolTempStepOperation = null;
                try
                {
                    dolTempStepOperation = TypeManager.Load(tpeOperation, true) as DeployOperation;                        
                }
                catch 
                {
                    // A failure to load any single type ends the whole search. The exception text
                    // joins the language key, a message and the type name with the separator.
                    string strMsg = "Deploy operation ILoadable with typename " + tpeOperation.TypeName + " could not be loaded.";
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_ILOADABLE_COULD_NOT_BE_LOADED +
                        WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
                        strMsg + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
                        tpeOperation.TypeName);
                }

                // String equality here is ordinal and case-sensitive.
                if (dolTempStepOperation.Name == Name)
                {
                    dolStepOperation = dolTempStepOperation;
                    break;
                }
            }

            // This is also reached when no DeployOperation types were found at all.
            if (dolStepOperation == null)
            {
                string strMsg = "Deploy operation with name " + Name + " was not found.";
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_DEPLOYOPERATION_NOT_FOUND +
                    WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
                    strMsg + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR +
                    Name);
            }

            return dolStepOperation; 
        }


        public void Import(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentException("reader can not be null");

            // Import only acts when the reader is positioned on a DeployStep start element. In any
            // other position it returns without consuming input.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "DeployStep"))
            {
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "Name"))
                    {
                        // ReadString leaves the reader on the Name end element, so the checks
                        // below see nothing for this node.
                        m_strName = reader.ReadString();
                    }
                    else if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "Description"))
                    {
                        m_strDescription = reader.ReadString();
                    }
                    else if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "Parameters"))
                    {
                        // Reads parameter elements until the end of Parameters or of DeployStep.
                        // Each DeployOperationParameter element is passed to that parameter's own
                        // Import.
                        while (reader.Read())
                        {
                            if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "DeployOperationParameter"))
                            {
                                DeployOperationParameter dosp = new DeployOperationParameter();
                                dosp.Import(reader);
                                // Parameters are appended to whatever the list already holds, so
                                // importing into a bag that already has parameters adds to them.
                                m_lstParameters.Add(dosp);
                            }
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == "Parameters"))
                                break;
                            if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == "DeployStep"))
                                break;
                        }
                    }

                    // This check runs after every branch, so a DeployStep end element also stops
                    // the outer loop when the inner Parameters loop stopped on it.
                    if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == "DeployStep"))
                        break;
                }
            }
        }

        #region IExportable Members

        public void Export(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentException("writer can not be null");

            // Elements are written in the order Import expects them. Null name or description is
            // written as an empty element, so after a round trip it comes back as an empty string.
            writer.WriteStartElement("DeployStep");

            writer.WriteStartElement("Name");
            writer.WriteString(m_strName != null ? m_strName : "");
            writer.WriteEndElement();

            writer.WriteStartElement("Description");
            writer.WriteString(m_strDescription != null ? m_strDescription : "");
            writer.WriteEndElement();

            writer.WriteStartElement("Parameters");
            // A null list produces an empty Parameters element, which Import reads back as an
            // empty list.
            if (m_lstParameters != null)
            {
                foreach (DeployOperationParameter dosp in m_lstParameters)
                {
                    dosp.Export(writer);
                }
            }
            writer.WriteEndElement();


            // Closes DeployStep, which is the end element that stops the loops in Import.
            writer.WriteEndElement();

        }

        #endregion
    }
}
