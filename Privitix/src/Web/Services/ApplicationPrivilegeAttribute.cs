/*
 * A method-boundary aspect that, before a service facade method runs, asserts that the caller's
 * session holds the listed application privileges.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Aspects;

namespace Privitix.Web.Services
{
    public sealed class ApplicationPrivilegeAttribute : OnMethodBoundaryAspectAttribute
    {
        private string[] m_arrPrivilegeNames;
        public IEnumerable<string> PrivilegeNames
        {
            get
            {
                return m_arrPrivilegeNames;
            }
        }

        public ApplicationPrivilegeAttribute(params string[] arrPrivilegeNames)
        {
            m_arrPrivilegeNames = arrPrivilegeNames;
        }

        public override void OnEntry(MethodExecutionArgs args)
        {
            if (args.Target is ServiceFacadeBase)
            {
                // GetSession is looked up on the runtime type and given the method's first
                // argument as the application ID, so decorated methods must take that ID first.
                // Targets that are not service facades skip the check.
                MethodInfo methodInfo = args.TargetType.GetMethod("GetSession", BindingFlags.Public | BindingFlags.Instance);
                // call GetSession with firt parameter as arguments ApplicationId
                var session = (Directory.ISession)methodInfo.Invoke(args.Target, new object[] { args.Arguments[0] });

                session.AssertApplicationPrivileges(m_arrPrivilegeNames);
            }

        }
    }
}
