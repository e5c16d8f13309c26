/*
 * Defines the installable, serializable definition for a second Aplicom model, which behaves like
 * the A1 one except for its name, description and fixed identifier.
 */
using System;
using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.Aplicom
{
	[SerializeAttribute()]
	[Loadable(Installable=true, Description="Aplicom A9")]
	public class A9AplicomDeviceDefinition: AplicomDProtocolDeviceDefinition
	{
		
		#region Properties
		
		[SerializeAttribute()]
		public override string Name
		{
			get
			{
				return "Aplicom A9";
			}	
		}

		public override string Description
		{
			get { return "Aplicom A9"; }
		}

		[SerializeAttribute()]
		public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{532A3F54-1DAF-403A-90BE-216711AFAAFC}");
			}
		}

		#endregion
		
		
		/// <summary>
		/// The explicit base() call behaves the same as the implicit one in the A1 definition.
		/// </summary>
		public A9AplicomDeviceDefinition()
			: base()
		{ 
		}
	}
}
