/*
 * Holds the old and new Version values passed to the constructor and exposes them read-only
 * through OldVersion and NewVersion; nothing in the class changes them afterwards.
 */
using System;

namespace Privitix.Directory
{
    public class ApplicationSetupContext
	{
		private Version m_oldVersion = null;
		private Version m_newVersion = null;

		public ApplicationSetupContext(Version oldVersion, Version newVersion)
		{
			this.m_newVersion = newVersion;
			this.m_oldVersion = oldVersion;
		
		}

		public Version OldVersion
		{
			get { return m_oldVersion; }
		}

		public Version NewVersion
		{
			get { return m_newVersion; }
		}
	}
}
