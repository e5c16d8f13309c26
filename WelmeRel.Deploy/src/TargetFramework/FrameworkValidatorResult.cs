/*
 * Records a framework check as separate IIS and service pass flags, fixed at construction, and
 * declares two framework version values.
 */
using System.ServiceProcess;

namespace WelmeRel.Deploy.TargetFramework
{
    public enum FrameworkVersion
    {
        Net20,
        Net40,
    }

    public class FrameworkValidatorResult
    {
        public FrameworkValidatorResult( bool bIIS , bool bService )
        {
            IISPassed = bIIS;
            ServicePassed = bService;
        }

        public bool IISPassed
        { get; private set; }

        public bool ServicePassed
        { get; private set; }

        /// <summary>
        /// True only when both flags are true; either failing makes the whole check fail.
        /// </summary>
        public bool Passed
        {
            get
            {
                return IISPassed && ServicePassed;
            }
        }
    }
}
