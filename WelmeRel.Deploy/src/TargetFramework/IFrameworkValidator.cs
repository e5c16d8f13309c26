using System;

namespace WelmeRel.Deploy.TargetFramework
{	
	/// <summary>
	/// A generic interface for validating the .NET Framework target version
	/// for a couple of programs.
	/// </summary>
	public interface IFrameworkValidator
	{
		/// <summary>
		/// Validates whether the CLR version of the service is set to
		/// the target .NET framework version.
		/// </summary>
		/// <param name="targetFramework">The target framework version.</param>
		/// <returns>True if the CLR version of the service is set to the target .NET framework version, false otherwise.</returns>
		bool ValidateServiceClrFor(Version targetFramework);
		
		/// <summary>
		/// Validates whether the CLR version of the management console
		/// for IIS 7 and later is set to the target .NET framework version.
		/// </summary>
		/// <param name="targetFramework">The target framework version.</param>
		/// <returns>True if the CLR version of the IIS is set to the target .NET framework version, false otherwise.</returns>
		bool ValidateIISClrFor(Version targetFramework);
		
		/// <summary>
		/// Validates whether the registry is set to
		/// the target .NET framework version.
		/// </summary>
		/// <param name="targetFramework">The target framework version.</param>
		/// <returns>True if the CLR version of the registry is set to the target .NET framework version, false otherwise.</returns>
		bool ValidateRegistryFor(Version targetFramework);
	}
}
