/*
 * Builds the outgoing _DeleteDeployPackage NMEA command by rejecting non-positive package IDs,
 * setting the route, then adding one FRVAL sentence that carries the ID.
 */
using System;
using NLog;
using Privitix.Nmea;
using WelmeRel.Deploy.Command;

namespace WelmeRel.Deploy.Command
{
    /// <summary>
    /// Delete deploy package command
    /// </summary>
    public class DeleteDeployPackageCmdBuilder : FRCMD
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Create a $_DeleteDeployPackage cmd             
        /// </summary>
        /// <param name="iDeployPackageID">The deploy package ID</param>
        public DeleteDeployPackageCmdBuilder(ROUTE route, int iDeployPackageID)
            : base(null, "_DeleteDeployPackage", ParameterType.Nmea, 0, null)
        {               
            // Zero and negative IDs throw before any sentence is added.
            if (iDeployPackageID <= 0)
            {
                throw new ArgumentException("_DeleteDeployPackage command must specify a deploy package.");
            }

            SetRoute(route);

            // The receiving command reads the ID by matching this exact value name.
            FRVAL fRVAL = new FRVAL("DeployPackageID", iDeployPackageID);
            AddSentence(fRVAL.ToSentence());              
        }       
    }
}
