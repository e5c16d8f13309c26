/*
 * Decides whether a target .NET Framework version can be used, by checking the running CLR and the
 * installed framework entries. In the service process the checks run locally. Elsewhere the CLR
 * and registry questions go to the service as a _FrameworkValidator command over a trusted
 * connection, and the boolean reply is parsed. The protected virtual hooks supply the process
 * kind, the installed versions and the CLR version. AssertTargetFramework turns the three checks
 * into deploy exceptions, and ParseTargetFramework converts a package's TargetFramework text into
 * a Version.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.License;
using WelmeRel.Online.Net.Tcp;
using System.Security.Policy;

namespace WelmeRel.Deploy.TargetFramework
{
    public class FrameworkValidator : IFrameworkValidator
    {
        /// <summary>
        /// In the service process this checks the service's own CLR. Anywhere else it asks the
        /// service with Op.Clr through SendCommandTrusted.
        /// </summary>
        public virtual bool ValidateServiceClrFor(Version targetFramework)
        {
            if(targetFramework == null) throw new ArgumentNullException("targetFramework");            

            if(IsService())
            {
                return CheckClr(targetFramework);
            }
            else
            {
                return SendCommandTrusted(new FrameworkValidatorCmdBuilder(FrameworkValidatorCmdBuilder.Op.Clr, targetFramework), cmd => FrameworkValidatorCmdBuilder.ParseResult(cmd));
            }
        }

        public virtual bool ValidateIISClrFor(Version targetFramework)
        {
            if(targetFramework == null) throw new ArgumentNullException("targetFramework");

            // This check is only for the non-service process: the CLR of the current process is
            // the one checked.
            if(IsService())
            {
                throw new InvalidOperationException("Checking IIS app pool .Net version from Service is not supported");
            }
            return CheckClr(targetFramework);
        }

        public virtual bool ValidateRegistryFor(Version targetFramework)
        {
            if(targetFramework == null) throw new ArgumentNullException("targetFramework");

            if(IsService())
            {
                return CheckRegistryFor(targetFramework);
            }
            else
            {
                return SendCommandTrusted(new FrameworkValidatorCmdBuilder(FrameworkValidatorCmdBuilder.Op.Registry, targetFramework), cmd => FrameworkValidatorCmdBuilder.ParseResult(cmd));
            }
        }

        private bool CheckClr(Version targetFramework)
        {
            // Major 2 always passes, major 4 needs the running CLR to be major 4, and any other
            // major fails. For example, target 4.6 under CLR 2.0 returns false.
            if(targetFramework.Major == 2)
            {
                // Pretty sure 4.0 supports 2.0
                return true;
            }
            else if(targetFramework.Major == 4)
            {
                return GetClrVersion().Major == 4;
            }
            else
            {
                return false;
            }
        }

        private bool CheckRegistryFor(Version targetFramework)
        {
            if (targetFramework.Major == 2)
            {
                // Pretty sure 4.0 supports 2.0, we don't care 2.0 is installed
                return true;
            }
            else if (targetFramework.Major == 4)
            {
                // 4.0.30319.0
                List<NetFrameworkInfo> lstNet = GetInstalledVersions();
                // A Full variant with major version 4 is required. Find returns the first such
                // entry, so its Release is the one compared below.
                NetFrameworkInfo net = lstNet.Find(f => new Version(f.Version).Major == 4 && String.Compare(f.Variant, "Full", true) == 0);
                if (net == null)
                    return false;

                // Check release for newer versions
                if (targetFramework.Major == 4 && targetFramework.Minor == 0)
                    return true; // 4.0 has no release
                
                // Each listed 4.x target maps to a minimum Release. For example, target 4.5.1
                // needs Release >= 378675, and a missing Release fails. Version equality compares
                // every component, so 4.5.0 does not equal 4.5 and throws, as does any unlisted
                // target such as 4.7.
                int nRequiredRelease = 0;
                if (targetFramework == new Version(4, 5))
                    nRequiredRelease = 378389;
                else if(targetFramework == new Version(4, 5, 1))
                    nRequiredRelease = 378675;
                else if (targetFramework == new Version(4, 5, 2))
                    nRequiredRelease = 379893;
                else if(targetFramework == new Version(4, 6))
                    nRequiredRelease = 393295;
                else if (targetFramework == new Version(4, 6, 1))
                    nRequiredRelease = 394254;
                else if (targetFramework == new Version(4, 6, 2))
                    nRequiredRelease = 394802;
                else
                    throw new InvalidOperationException("Not supported .Net version: " + targetFramework);

                return net.Release.HasValue && net.Release.Value >= nRequiredRelease;
            }
            else
            {
                throw new InvalidOperationException("Not supported .Net version" + targetFramework); 
            }
        }

        protected virtual bool IsService()
        {
            return WelmeRel.Online.GateApplication.IsService;
        }

        protected virtual List<NetFrameworkInfo> GetInstalledVersions()
        {
            return new NetFrameworkDetection().GetInstalledVersions();
        }

        protected virtual Version GetClrVersion()
        {
            return Environment.Version;
        }

        private delegate TResult ParseResponse<TResult>(GenericCmd response);
        
        /// <summary>
        /// Disconnect runs in finally, even when ConnectTrusted, the command or the reply parsing
        /// throws.
        /// </summary>
        private static TResult SendCommandTrusted<TResult>(FRCMD cmd, ParseResponse<TResult> parseResponse)
        {
            WelmeRelClientTrust client = new WelmeRelClientTrust();
            try
            {
                client.ConnectTrusted();
                GenericCmd response = client.CmdToServer(cmd);
                return parseResponse(response);
            }
            finally
            {
                client.Disconnect();
            }
        }

        public static void AssertTargetFramework(RepositoryDeployPackageBag bag, IFrameworkValidator validator)
        {
            AssertTargetFramework(ParseTargetFramework(bag), validator);
        }

        public static void AssertTargetFramework(Version targetFramework, IFrameworkValidator validator)
        {
            if(targetFramework == null) throw new ArgumentNullException("targetFramework");
            if(validator == null) throw new ArgumentNullException("validator");

            // Only major 2 skips the checks. Every other major goes through the validator, and the
            // local registry check throws for majors other than 2 and 4.
            if(targetFramework.Major == 2)
            {
                // No check
            }
            else // 4
            {
                // The registry result is taken first but only chooses the message text, because a
                // CLR failure in IIS or the service takes priority. If the IIS check fails, the
                // service check is skipped. For example, 4.5 installed with the pool on CLR 2
                // gives the "requires ... or later" text, while good CLRs without 4.5 installed
                // give "Please install".
                bool bIsInstalled = validator.ValidateRegistryFor(targetFramework);

                if (!validator.ValidateIISClrFor(targetFramework) || !validator.ValidateServiceClrFor(targetFramework))
                {
                    throw new WelmeRelDeployException((bIsInstalled ? "This package requires Microsoft .NET Framework " + targetFramework + " or later, " : "Install Microsoft .Net Framework " + targetFramework + " or later, and ") +
                            "go to Plugins -> Target Framework page to change the configuration.", false); // No error report
                }

                if(!bIsInstalled)
                {
                    throw new WelmeRelDeployException("Please install Microsoft .Net Framework " + targetFramework + " or later.", false);
                }
            }
        }

        public static Version ParseTargetFramework(RepositoryDeployPackageBag bag)
        {            
            // Comparisons ignore case, so "net20" and "NET40" also match. A null or empty value
            // means 2.0.
            if (String.IsNullOrEmpty(bag.TargetFramework) || String.Compare("Net20", bag.TargetFramework, true) == 0)
            {                
                return new Version(2, 0);
            }
            else if (String.Compare("Net40", bag.TargetFramework, true) == 0)
            {
                return new Version(4, 0);
            }

            else // Version
            {
                try
                {
                    // Assumes a three-character prefix: "Net4.6.1" yields 4.6.1. Values too short
                    // or not a valid version become a deploy exception.
                    return new Version(bag.TargetFramework.Substring(3));
                }
                catch
                {
                    throw new WelmeRelDeployException("Not supported framework version: " + bag.TargetFramework, false);
                }
            }

        }
    }
}
