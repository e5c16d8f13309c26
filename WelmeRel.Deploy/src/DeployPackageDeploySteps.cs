/*
 * Holds a deploy package's ID, name, namespace and an ordered list of DeployStepBag items, and
 * converts them to and from XML by hand. Export writes a DeployPackageDeploySteps element holding
 * three child elements, then lets each step write itself. Import reads the same shape back, hands
 * each DeployStep element to DeployStepBag.Import, and stops at the matching end element. Clone,
 * Equals and GetHashCode all walk the step list through DeployStepBag's own Clone, Equals and
 * GetHashCode, so their results depend on those members.
 */
using static Privitix.Serialization.Xml;
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using System.Xml;

namespace WelmeRel.Deploy
{
    //This class is used to serialize the deploy steps.
    [SerializeAttribute]
    public class DeployPackageDeploySteps : IImportable, IExportable
    {
        [SerializeAttribute]
        public int DeployPackageID
        {
            get { return m_iDeployPackageID; }
            set { m_iDeployPackageID = value; }
        }
        /// <summary>
        /// The deploy package name.
        /// </summary>
        private string m_strDeployPackageName = "";

        /// <summary>
        /// The deploy package namespace.
        /// </summary>
        private string m_strDeployPackageNamespace = "";

        [SerializeAttribute]
        public string DeployPackageName
        {
            get { return m_strDeployPackageName; }
            set { m_strDeployPackageName = value; }
        }

        [SerializeAttribute]
        public string DeployPackageNamespace
        {
            get { return m_strDeployPackageNamespace; }
            set { m_strDeployPackageNamespace = value; }
        }

        /// <summary>
        /// Created once and exposed without a setter, so this instance is never replaced. Callers
        /// and Import add to it directly. Import appends without clearing, so importing twice into
        /// one object keeps the steps from both reads.
        /// </summary>
        private List<DeployStepBag> m_lstDeploySteps = new List<DeployStepBag>();

        [SerializeAttribute]
        public List<DeployStepBag> DeploySteps
        {
            get { return m_lstDeploySteps; }
        }

        /// <summary>
        /// Returns a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy.</returns>
        public DeployPackageDeploySteps Clone()
        {
            DeployPackageDeploySteps clone = new DeployPackageDeploySteps();
            clone.DeployPackageID = this.DeployPackageID;
            // Builds a new string with the same characters. Name and namespace must be non-null
            // here, because ToCharArray is called on them.
            clone.DeployPackageName = new String(this.DeployPackageName.ToCharArray());
            clone.DeployPackageNamespace = new String(this.DeployPackageNamespace.ToCharArray());
            if (this.DeploySteps != null)
            {
                foreach (DeployStepBag step in this.DeploySteps)
                {
                    clone.DeploySteps.Add(step.Clone());
                }
            }
            return clone;
        }

        /// <summary>
        /// Calculates a 32 bit hash code for this object.
        /// </summary>
        /// <returns>A 32 bit integer for this object.</returns>
        public override int GetHashCode()
        {
            // XOR makes the result independent of step order, and equal step hashes cancel out.
            // Two steps hashing to 5 contribute 5 ^ 5 = 0. Equal objects still get equal hashes,
            // because Equals compares the same fields.
            int len = m_iDeployPackageID.GetHashCode();
            len ^= DeployPackageName != null ? DeployPackageName.GetHashCode() : 0;
            len ^= DeployPackageNamespace != null ? DeployPackageNamespace.GetHashCode() : 0;
            if (this.DeploySteps != null)
            {
                foreach (DeployStepBag step in this.DeploySteps)
                {
                    len ^= step.GetHashCode();
                }
            }
            else
            {
                len ^= 0;
            }
            return len;
        }

        /// <summary>
        /// Returns true if two objects are equal.
        /// </summary>
        /// <param name="obj">The object to test against.</param>
        /// <returns>True if both objects are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if (obj is DeployPackageDeploySteps)
            {
                // Equality compares the ID, name, namespace and each step in order.
                DeployPackageDeploySteps other = (DeployPackageDeploySteps)obj;
                // The static String.Equals accepts null on either side. The counts are compared
                // before the loop, so indexing other.DeploySteps[i] stays in range.
                isEqual = m_iDeployPackageID == other.m_iDeployPackageID
                    && String.Equals(DeployPackageName, other.DeployPackageName)
                    && String.Equals(DeployPackageNamespace, other.DeployPackageNamespace)
                    && DeploySteps.Count == other.DeploySteps.Count;
                // Because isEqual is part of the loop condition, the loop stops at the first pair
                // that differs. Object.Equals returns true when both items are null, and otherwise
                // calls the first item's Equals.
                for (int i = 0; isEqual && i < DeploySteps.Count; i++)
                {
                    isEqual = Object.Equals(DeploySteps[i], other.DeploySteps[i]);
                }
            }

            return isEqual;
        }

        #region IImportable Members

        /// <summary>
        /// Import in the object
        /// </summary>
        /// <param name="reader">XML reader</param>
        public void Import(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentException("reader can not be null");
            }

            // The reader must already sit on the DeployPackageDeploySteps start element. Otherwise
            // nothing is read and all fields keep their values.
            if (reader.NodeType == XmlNodeType.Element &&
                reader.LocalName == "DeployPackageDeploySteps")
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "DeployPackageID")
                    {
                        // Int32.Parse throws on text that is not an integer or is outside the
                        // Int32 range.
                        m_iDeployPackageID = Int32.Parse(reader.ReadString());
                    }

                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "DeployPackageName")
                    {
                        m_strDeployPackageName = reader.ReadString();
                    }

                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "DeployPackageNamespace")
                    {
                        m_strDeployPackageNamespace = reader.ReadString();
                    }

                    if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "DeployStep")
                    {
                        // DeployStepBag.Import receives the reader positioned on the DeployStep
                        // element.
                        DeployStepBag deployStepBag = new DeployStepBag();
                        deployStepBag.Import(reader);
                        m_lstDeploySteps.Add(deployStepBag);
                    }

                    // Without this break, reading would continue past this object's element until
                    // the document ends.
                    if (reader.NodeType == XmlNodeType.EndElement &&
                        reader.LocalName == "DeployPackageDeploySteps")
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Backing field for DeployPackageID, which is 0 until it is set or imported.
        /// </summary>
        private int m_iDeployPackageID;

        #endregion

        #region IExportable Members

        /// <summary>
        /// Export the object
        /// </summary>
        /// <param name="writer">XML Writer</param>
        public void Export(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentException("writer can not be null");
            }

            // These element names match the ones Import looks for, so Export followed by Import
            // rebuilds the same ID, name and namespace.
            writer.WriteStartElement("DeployPackageDeploySteps");

            writer.WriteStartElement("DeployPackageID");
            writer.WriteString(m_iDeployPackageID.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("DeployPackageName");
            // A null name is written as an empty element, so after Import it comes back as ""
            // rather than null.
            writer.WriteString(m_strDeployPackageName != null ? m_strDeployPackageName : "");
            writer.WriteEndElement();

            writer.WriteStartElement("DeployPackageNamespace");
            writer.WriteString(m_strDeployPackageNamespace != null ? m_strDeployPackageNamespace : "");
            writer.WriteEndElement();

            // Import only picks up step elements named DeployStep.
            foreach (DeployStepBag deployStepBag in m_lstDeploySteps)
            {
                deployStepBag.Export(writer);
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
