/*
 * Holds two read-only formatting flags fixed at construction: include unit names (default true)
 * and ignore format (default false); the shorter constructors chain to the two-argument one.
 */
namespace Privitix.Localization
{
	public class FormatOptions
	{
		private bool m_bIncludeUnitNames = true;

		private bool m_bIgnoreFormat = false;

		public FormatOptions() : this(true) { }
		public FormatOptions(bool bIncludeUnitNames) : this(bIncludeUnitNames, false) { }

		public FormatOptions(bool bIncludeUnitNames, bool bIgnoreFormat)
		{
			m_bIncludeUnitNames = bIncludeUnitNames;
			m_bIgnoreFormat = bIgnoreFormat;
		}

		public bool IncludeUnitName
		{
			get
			{
				return m_bIncludeUnitNames;
			}
		}


		public bool IgnoreFormat
		{
			get
			{
				return m_bIgnoreFormat;
			}
		}
	}

}
