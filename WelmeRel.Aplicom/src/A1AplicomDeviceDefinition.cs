/*
 * Defines an installable, serializable device definition for one Aplicom model; it inherits the
 * field list and default mappings from its base classes and only supplies a fixed name,
 * description and identifier.
 */
using System;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Aplicom
{
	[SerializeAttribute()]
	[Loadable(Installable=true, Description="Aplicom A1")]
	public class A1AplicomDeviceDefinition: AplicomDProtocolDeviceDefinition
	{
		#region Properties

		[SerializeAttribute()]
		public override string Name
		{
			get
			{
				return "Aplicom A1";
			}	
		}

		public override string Description
		{
			get { return "Aplicom A1"; }
		}

		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{53ACBAAC-F125-464E-8A49-959A6BFACEEE}");
			}
		}

		#endregion

		public A1AplicomDeviceDefinition()
		{
		}
	}
}
