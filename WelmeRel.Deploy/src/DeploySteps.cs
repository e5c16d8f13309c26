using static Privitix.Serialization.Xml;
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using System.Xml;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Recipe of steps to be used when deploying a given command.
    /// The deploy steps MUST be uninterupted from the start to the end. If not there might
    /// be an exception during deployment indicating that there are none that could 
    /// deploy or that there are multiple to select from for some step(s).
    /// </summary>
    [Serialize()]
    public class DeploySteps : IImportable, IExportable 
    {
        private int m_iCommandID;
        /// <summary>
        /// List order defines the overall step numbering: each package's steps follow those of the
        /// packages before it.
        /// </summary>
        private List<DeployPackageDeploySteps> m_lstDeployPackagesDeploySteps = new List<DeployPackageDeploySteps>();
        private string m_strCommandName = "";

        // Used and cached when finding start steps etc.
        private Dictionary<int, int> m_dictDeployPackageIDToStepMap = null;
        private Dictionary<int, int> m_dictStepToDeployPackageIDMap = null;

        public DeploySteps() 
        {}

        #region Properties and methods

        [Serialize]
        public int CommandID
        {
            get { return m_iCommandID; }
            set { m_iCommandID = value; }
        }

        /// <summary>
        /// This field is not serialized on purpose.
        /// </summary>
        public String CommandName
        {
            get { return m_strCommandName; }
            set { m_strCommandName = value; }
        }

        /// <summary>.
        /// Get all steps of deploy packages
        /// </summary>
        [Serialize]
        public List<DeployPackageDeploySteps> DeployPackagesDeploySteps
        {
            get { return m_lstDeployPackagesDeploySteps; }
        }

        /// <summary>
        /// Get steps for a deploy package with the provided Id.
        /// </summary>
        /// <param name="iDeployPackageID">The id of the deploy package for which to get steps.</param>
        /// <returns>The deploy package deploy steps for the deploy package with the provided id.
        /// If there is no such steps null will be returned.</returns>
        public DeployPackageDeploySteps GetDeployPackageDeploySteps(Int32 iDeployPackageID)
        {
            // Returns the first package with this ID, or null when none has it.
            return m_lstDeployPackagesDeploySteps.Find(delegate(DeployPackageDeploySteps steps)
            {
                return steps.DeployPackageID == iDeployPackageID;
            });
        }

        public DeployPackageDeploySteps GetDeployPackageDeploySteps(string strDeployPackageName, String strDeployPackageNamespace)
        {
            return m_lstDeployPackagesDeploySteps.Find(delegate(DeployPackageDeploySteps steps)
            {
                // Both name and namespace must match exactly. Returns the first match, or null.
                return steps.DeployPackageName == strDeployPackageName && steps.DeployPackageNamespace == strDeployPackageNamespace;
            });
        }

        /// <summary>
        /// Gets the DeployPackageDeploySteps associated wit the provided 1-based totoal step index.
        /// </summary>
        /// <param name="iStepIndex">1-based step index.</param>
        /// <returns>DeployPackageDeploySteps associated with a given 1-based step index. 
        /// If the step index is out of range an ArgumentOutOfRangeException will be thrown.
        /// If the step index is not > 0 an ArgumentException will be thrown.
        /// </returns>
        public DeployPackageDeploySteps GetDeployPackageDeployStepsByStepIndex(Int32 iStepIndex)
        {
            DeployPackageDeploySteps dpds = null;

            if (!(iStepIndex > 0))
                throw new System.ArgumentException("iStepIndex must be > 0. The index is 1-based.");
            if (iStepIndex > TotalStepCount)
                throw new System.ArgumentOutOfRangeException("iStepIndex is out of range.");
            
            // Steps of successive packages are collected until the requested position is covered.
            // For example, with package A of 3 steps and package B of 2, index 4 is reached only
            // after B is added, so B is returned.
            List<DeployStepBag> lstDeployStepBags = new List<DeployStepBag>();

            foreach (DeployPackageDeploySteps steps in m_lstDeployPackagesDeploySteps)
            {
                lstDeployStepBags.AddRange(steps.DeploySteps);

                if (lstDeployStepBags.Count > (iStepIndex - 1))
                {   // The current steps contains the requested step.

                    dpds = steps;
                    break;
                }
            }            

            return dpds;
        }


        /// <summary>
        /// This is recomputed on each call, so it always reflects the current lists, unlike the
        /// cached maps.
        /// </summary>
        public int TotalStepCount
        {
            get
            {
                int iTotalStepCount = 0;
                foreach (DeployPackageDeploySteps dps in m_lstDeployPackagesDeploySteps)
                {
                    iTotalStepCount += dps.DeploySteps.Count;
                }

                return iTotalStepCount;
            }
        }


        /// <summary>
        /// Gets the 1-based step index corresponding to the startstep of the DeployPackage having the provided Deploy package ID.
        /// </summary>
        /// <param name="iDeployPackageID">The Deploy package ID identifying the deploy package to return the start step index of.</param>
        public int GetStartStepIndexByDeployPackageID(int iDeployPackageID)
        {
            if (m_dictDeployPackageIDToStepMap == null)
            {
                // Create an dictionary and map all the steps in order to the deploy package IDs.
                m_dictDeployPackageIDToStepMap = new Dictionary<int, int>();
                int iConsecutiveStepsCount = 0;
                foreach (DeployPackageDeploySteps dpds in m_lstDeployPackagesDeploySteps)
                {
                    m_dictDeployPackageIDToStepMap[dpds.DeployPackageID] = iConsecutiveStepsCount + 1; // The first step is 1-based.
                    iConsecutiveStepsCount += dpds.DeploySteps.Count;
                }
            }

            // An unknown ID throws instead of returning a default.
            if (!m_dictDeployPackageIDToStepMap.ContainsKey(iDeployPackageID))
                throw new ArgumentException("The provided deploy package ID is not contained by these deploy steps.");

            return m_dictDeployPackageIDToStepMap[iDeployPackageID];
        }
            
        /// <summary>
        /// Gets the Deploy package id corresponding to the 1-based totoal step index provided.
        /// </summary>
        /// <param name="iStepIndex">The 1-based step index for the step you with to get the Deploy package ID for.</param>
        /// <returns>Deploy package ID.</returns>
        public int GetDeployPackageIDByStepIndex(int iStepIndex)
        {
            if (!(iStepIndex > 0))
                throw new ArgumentException("iStepIndex must be > 0 (index is 1-based).");
            if (iStepIndex > TotalStepCount)
                throw new System.ArgumentOutOfRangeException("iStepIndex is out of range.");

            // This map is built from the start-step map, so both are created here if neither
            // exists yet. For example, with A of 3 steps and B of 2, steps 1 to 3 map to A and 4
            // to 5 map to B.
            if (m_dictStepToDeployPackageIDMap == null)
            {
                // Create an dictionary and map all the steps in order to the deploy package IDs.
                m_dictStepToDeployPackageIDMap = new Dictionary<int, int>();

                foreach (DeployPackageDeploySteps dpds in m_lstDeployPackagesDeploySteps)
                {   // Map the associated steps to the corresponding deploy package ID.
                    Int32 iStartStep = GetStartStepIndexByDeployPackageID(dpds.DeployPackageID);
                    Int32 iEndStep = iStartStep + dpds.DeploySteps.Count - 1;
                    for (Int32 i = iStartStep; i <= iEndStep; i++)
                    {
                        m_dictStepToDeployPackageIDMap[i] = dpds.DeployPackageID;
                    }
                }
            }

            // A step past TotalStepCount was already rejected above.
            if (!m_dictStepToDeployPackageIDMap.ContainsKey(iStepIndex))
                throw new ArgumentException("The provided step index is not mapped.");

            return m_dictStepToDeployPackageIDMap[iStepIndex];
        }

        /// <summary>
        /// Gets the Deploy package bag corresponding to the 1-based total step index provided.
        /// </summary>
        /// <param name="iStepIndex">The 1-based total step index for the step you with to get the Deploy step bag for.</param>
        public DeployStepBag GetDeployStepBagByStepIndex(int iStepIndex)
        {
            if (!(iStepIndex > 0))
                throw new ArgumentException("iStepIndex must be > 0 (index is 1-based).");
            if (iStepIndex > TotalStepCount)
                throw new System.ArgumentOutOfRangeException("iStepIndex is out of range.");

            DeployStepBag dsb = null;

            List<DeployStepBag> lstDeployStepBags = new List<DeployStepBag>();

            foreach (DeployPackageDeploySteps steps in m_lstDeployPackagesDeploySteps)
            {
                lstDeployStepBags.AddRange(steps.DeploySteps);

                // For example, with A of 3 steps and B of 2, index 5 is reached once B is added,
                // and the step is at flat position 4, which is B's second step.
                if (lstDeployStepBags.Count > (iStepIndex - 1))
                {   // The current steps contains the requested step.
                    dsb = lstDeployStepBags[iStepIndex - 1];
                    break;
                }
            }

            return dsb;
        }

        /// <summary>
        /// Gets the 1-based step index relative to the start step of the Deploy package associated with the provided 1-based total step index.
        /// If the step index provided is the same as the start step index of the Deploy package 1 will be returned. 
        /// </summary>
        /// <param name="iStepIndex">The 1-based total step index used when retrieving the realtive step index.</param>
        public int GetDeployPackageRelativeStepIndexByStepIndex(int iStepIndex)
        {
            // An index past TotalStepCount is rejected by GetDeployPackageDeployStepsByStepIndex
            // with ArgumentOutOfRangeException.
            if (!(iStepIndex > 0))
                throw new ArgumentException("iStepIndex must be > 0 (index is 1-based).");

            DeployPackageDeploySteps dps = GetDeployPackageDeployStepsByStepIndex(iStepIndex);
            int iStartStepIndex = GetStartStepIndexByDeployPackageID(dps.DeployPackageID);

            // For example, step 5 in a package starting at 4 gives 5 - 4 + 1 = 2.
            int iRelativeStepIndex = iStepIndex - iStartStepIndex + 1; // 1-based index.

            return iRelativeStepIndex;
        }

        /// <summary>
        /// Replaces the steps after the provided index of the deploy package identified with the provided ID with the provided steps.
        /// The deploy steps after the index are first removed, the deploy steps defined in the provided list of steps are then added.
        /// </summary>
        /// <param name="iDeployPackageID">The ID used to identify the deploy package for which to replace the steps.</param>
        /// <param name="iDeployPackageRelativeStepIndex">The 1-based step index, relative to the deploy package's start index.</param>
        /// <param name="lstSteps">The steps to use as the steps for the specified deploy package.</param>
        public void ReplaceDeployPackageDeployStepsAfterIndex(int iDeployPackageID,int iDeployPackageRelativeStepIndex, List<DeployStepBag> lstSteps)
        {
            if (!(iDeployPackageRelativeStepIndex > 0))
                throw new ArgumentException("iDeployPackageStepIndex must be > 0 (index is 1-based).");

            DeployPackageDeploySteps dps = GetDeployPackageDeploySteps(iDeployPackageID);

            if (dps == null)
                throw new ArgumentException("The provided deploy package ID is not contained by these deploy steps.");

            // At least one step must follow the given step. With 5 steps, the index may be 1 to 4.
            if (iDeployPackageRelativeStepIndex >= dps.DeploySteps.Count)
                throw new System.ArgumentOutOfRangeException("The there is no step after the the provided step index of the deploy package having the provided deploy package ID.");

            // Remove all steps after the provided index.
            Int32 iNumStepsAfterStepIndex = dps.DeploySteps.Count - iDeployPackageRelativeStepIndex;
            // The first iDeployPackageRelativeStepIndex steps are kept. For example, with 5 steps
            // and index 2, 3 steps are removed starting at 0-based position 2, so steps 1 and 2
            // stay and the new steps follow them.
            dps.DeploySteps.RemoveRange(iDeployPackageRelativeStepIndex, iNumStepsAfterStepIndex);

            // Add the new ones.
            dps.DeploySteps.AddRange(lstSteps);

            // Force a rebuild of the maps
            m_dictStepToDeployPackageIDMap = null;
            m_dictDeployPackageIDToStepMap = null;
        }

        /// <summary>
        /// Replaces all the steps to the end of the steps of the deploy package with the provided name and namespace with the provided steps.
        /// </summary>
        /// <param name="strDeployPackageName">The name of the deploy package for which to replace steps.</param>
        /// <param name="strDeployPackageNamespace">The namespace used to identify the deploy package for which to replace the steps.</param>
        /// <param name="iDeployPackageRelativeStepIndex">The 1-based step index, relative to the deploy package's start index.</param>
        /// <param name="lstSteps">The steps to use as the steps to the end for the specified deploy package.</param>
        public void ReplaceDeployPackageDeployStepsAfterIndex(string strDeployPackageName, string strDeployPackageNamespace,
            int iDeployPackageRelativeStepIndex, List<DeployStepBag> lstSteps)
        {
            if (!(iDeployPackageRelativeStepIndex > 0))
                throw new ArgumentException("iDeployPackageStepIndex must be > 0 (index is 1-based).");

            if (strDeployPackageName == null)
                throw new ArgumentException("strDeployPackageName can not be null");

            if (strDeployPackageNamespace == null)
                throw new ArgumentException("strDeployPackageNamespace can not be null");

            DeployPackageDeploySteps dps = GetDeployPackageDeploySteps(strDeployPackageName, strDeployPackageNamespace);

            if (dps == null)
                throw new ArgumentException("A deploy package with the provided name and namespace is not contained by these deploy steps.");

            // Unlike the ID overload, this one replaces the given step itself, so the index may
            // equal the step count.
            if (iDeployPackageRelativeStepIndex > dps.DeploySteps.Count)
                throw new System.ArgumentOutOfRangeException("The provided step index larger than the number of steps of the deploy package having the provided deploy package ID.");

            // Remove all steps from the provided index.
            Int32 iNumStepsAfterStepIndex = dps.DeploySteps.Count - iDeployPackageRelativeStepIndex + 1; // 1-base.
            // The given step is removed too. For example, with 5 steps and index 2, 4 steps are
            // removed starting at 0-based position 1, so only step 1 stays.
            dps.DeploySteps.RemoveRange(iDeployPackageRelativeStepIndex - 1, iNumStepsAfterStepIndex);

            // Add the new ones.
            dps.DeploySteps.AddRange(lstSteps);

            // Force a rebuild of the maps
            m_dictStepToDeployPackageIDMap = null;
            m_dictDeployPackageIDToStepMap = null;
        }


        #endregion

        #region helper methods

        /// <summary>
        /// Private method used when initially doing the mapping from total 1-based step index to ID of the deploy package 
        /// corresponding to that step.
        /// </summary>
        /// <param name="iStartStep">The 1-based total step index to start mapping from.</param>
        /// <param name="iStopStep">The 1-based total step index to stop mapping at (not inclusive).</param>
        /// <param name="iDeployPackageID">The ID of the deploy package which contains the steps between the given start and stop steps.</param>
        private void AddStepIntervalToDeployPackageIDMap(Int32 iStartStep, Int32 iStopStep, Int32 iDeployPackageID)
        {
            if (!(iStartStep > 0))
                throw new System.ArgumentException("iStartStep must be > 0 (index is 1-based).");

            if (!(iStopStep > 0))
                throw new System.ArgumentException("iStopStep must be > 0 (index is 1-based).");

            if (iStartStep > TotalStepCount)
                throw new System.ArgumentOutOfRangeException("iStartStep is out of range.");

            if (iStopStep > TotalStepCount)
                throw new System.ArgumentOutOfRangeException("iStopStep is out of range.");

            // The stop step is not mapped. Both bounds must lie in 1..TotalStepCount, and
            // m_dictStepToDeployPackageIDMap must already exist.
            for (Int32 iStepIndex = iStartStep; iStepIndex < iStopStep; iStepIndex++)
            {
                m_dictStepToDeployPackageIDMap[iStepIndex] = iDeployPackageID;
            }
        }
        #endregion

        #region overrides

        public override int GetHashCode()
        {
            // CommandName is included in the hash even though it is not marked for serialization.
            int iHashCode = m_iCommandID.GetHashCode();
            iHashCode = m_strCommandName != null ? iHashCode ^ m_strCommandName.GetHashCode() : iHashCode ^ 0;
            if (this.DeployPackagesDeploySteps != null)
            {
                foreach (DeployPackageDeploySteps dps in this.DeployPackagesDeploySteps)
                {
                    iHashCode = iHashCode ^ dps.GetHashCode();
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
            DeploySteps det = obj as DeploySteps;
            if (det != null)
                blnMatch = GetHashCode() == det.GetHashCode() && HasSameContent(det);

            return blnMatch;
        }

        private bool HasSameContent(DeploySteps det)
        {
            if (m_iCommandID != det.m_iCommandID || !String.Equals(m_strCommandName, det.m_strCommandName))
                return false;
            if (m_lstDeployPackagesDeploySteps.Count != det.m_lstDeployPackagesDeploySteps.Count)
                return false;
            for (int i = 0; i < m_lstDeployPackagesDeploySteps.Count; i++)
            {
                if (!Object.Equals(m_lstDeployPackagesDeploySteps[i], det.m_lstDeployPackagesDeploySteps[i]))
                    return false;
            }
            return true;
        }
        #endregion

        #region IImportable Members

        /// <summary>
        /// The reader is scanned from its current position for a DeploySteps element, and packages
        /// are appended to the existing list. The outer loop keeps reading after the DeploySteps
        /// end tag until the reader is exhausted.
        /// </summary>
        public void Import(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentException("reader can not be null");

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "DeploySteps"))
                {
                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "CommandID"))
                        {
                            // A CommandID that is not an integer makes Int32.Parse throw, which
                            // ends the import.
                            this.m_iCommandID = Int32.Parse(reader.ReadString());
                        }
                        else if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "CommandName"))
                        {
                            // CommandName is read when present, and Export always writes it.
                            this.m_strCommandName = reader.ReadString();
                        }
                        else if ((reader.NodeType == XmlNodeType.Element) && (reader.LocalName == "DeployPackageDeploySteps"))
                        {
                            DeployPackageDeploySteps dpds = new DeployPackageDeploySteps();
                            dpds.Import(reader);
                            m_lstDeployPackagesDeploySteps.Add(dpds);
                        }

                        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.LocalName == "DeploySteps"))
                            break;
                    }
                }
            }
        }

        #endregion

        #region IExportable Members

        public void Export(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentException("writer can not be null");

            writer.WriteStartElement("DeploySteps");

            writer.WriteStartElement("CommandID");
            writer.WriteString(m_iCommandID.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("CommandName");
            writer.WriteString(m_strCommandName != null ? m_strCommandName : "");
            writer.WriteEndElement();

            // Packages are written in list order, which Import restores and on which all step
            // numbering depends.
            foreach (DeployPackageDeploySteps dps in m_lstDeployPackagesDeploySteps)
            {
                dps.Export(writer);
            }

            writer.WriteEndElement();
        }

        #endregion


        #region logging

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
