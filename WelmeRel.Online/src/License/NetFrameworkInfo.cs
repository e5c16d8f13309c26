/*
 * Describes one detected .NET Framework installation with values fixed at construction. It
 * requires a name and a version, and formats them for display.
 */
using System;
using System.Text;

namespace WelmeRel.Online.License
{
	public class NetFrameworkInfo
	{
		//
		// Properties
		//
		public string Name { get; private set; }
		public string Variant { get; private set; }
		public string Version { get; private set; }

		/// <summary>
		/// An optional release number for a specific version.
		/// </summary>
		public Nullable<int> Release { get; private set; } 

		//
		// Constructors
		//
		public NetFrameworkInfo(string strName, string strVariant, string strVersion, Nullable<int> release)
		{
			// Name and Version must be non-empty, while Variant and Release may be null.
			if (String.IsNullOrEmpty(strName))
				throw new ArgumentException("Name is null or empty");

			if (String.IsNullOrEmpty(strVersion))
				throw new ArgumentNullException("Version is null or empty");

			Name = strName;
			Variant = strVariant;
			Version = strVersion;
			Release = release;
		}

		//
		// Methods
		//
		public override string ToString()
		{
			// Formats the name, the variant in parentheses if present, the version and the release
			// if present; for example, "v4", "Full", "4.5" and 1 give "v4 (Full) 4.5 1".
			StringBuilder sb = new StringBuilder();
			sb.Append(Name);
			if (!String.IsNullOrEmpty(Variant))
			{
				sb.Append(" (");
				sb.Append(Variant);
				sb.Append(")");
			} // if
			sb.Append(" ");
			sb.Append(Version);

			if (Release.HasValue)
			{
				sb.Append(" ");
				sb.Append(Release.Value);
			}

			return sb.ToString();
		}
	}
}
