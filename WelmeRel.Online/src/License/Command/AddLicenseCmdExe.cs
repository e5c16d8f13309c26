/*
 * Handles the _AddLicense command on the server side. DoProcessSentence keeps the value of a
 * matching FRVAL as the license XML, and Commit then hands that XML to LicenseManager.Add. Any
 * exception is logged and sent back as an FRERR sentence instead of calling base.Commit.
 */
using System;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Command;
using WelmeRel.Online.License;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Online.License.Command
{
	[Loadable(Installable = true, Description = "License Server _LicActivate")]
	public sealed class AddLicenseCmdExe : SystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// This stays null if no matching value arrived; LicenseManager.Add then throws an
		/// ArgumentException, which Commit reports as FRERR.
		/// </summary>
		private string m_LicenseKeyXml = null;

		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL frval = new FRVAL(sentence);
				if (frval.IsName("xmL"))
				{
					m_LicenseKeyXml = frval.Value;
				}
			}
		}

		public override void Commit()
		{
			try
			{
				LicenseManager licenseManager = new LicenseManager();
				licenseManager.Add(m_LicenseKeyXml);

				base.Commit();
			}
			catch (Exception err)
			{
				m_nlog.ErrorException(err.GetType().ToString(), err);
				m_nlog.Error(err.Message);
				NmeaConnection.WelmeRelToProtocol(new FRERR(err.GetType().ToString(), err.Message).ToSentence());
			}
		}

		public override void Rollback()
		{
		}

		public override string Name
		{
			get { return "_AddLicense"; }
		}
		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
