/*
 * The CAREU Ux overrides only its GUID, name and description; all other behaviour, including its
 * message fields, comes from U1DeviceDefinition.
 */
using System;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.CydaTro
{
	/// <summary>
	/// CydaTro CAREU Ux
	/// </summary>
    [Serialize, Loadable(Description = "CydaTro CAREU Ux", Installable = true)]
    public class UxDeviceDefinition : U1DeviceDefinition
	{
        /// <summary>
        /// Its own fixed GUID keeps it distinct from the U1 definition it extends.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{E141C691-AD3E-4D05-ABE4-B3587120BBA1}");
			}
		}

        [Serialize]
		public override string Name
		{
			get
			{
				return "CAREU Ux";
			}
		}

        public override string Description
		{
			get
			{
				return "CAREU Ux";
			}
		}
	}
}
