using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online.Quota;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// The report quotas of an application: how long report processing and rendering may take, in
	/// seconds, kept in the application's settings. Edited in SiteAdmin's quotas by
	/// ReportQuotaControl (071).
	/// </summary>
	[Loadable(Installable = true, Description = "Report processing and rendering quotas of an application.")]
	public class ReportQuotaSettingsPlugin : QuotaSettingsPlugin
	{
		/// <summary>
		/// Application settings keys of the two limits (seconds).
		/// </summary>
		public const string PROCESSING_LIMIT = "REPORT_PROCESSING_LIMIT";
		public const string RENDERING_LIMIT = "REPORT_RENDERING_LIMIT";

		/// <summary>
		/// Longest report processing allowed, in seconds.
		/// </summary>
		public int ProcessingLimitSec { get; set; }

		/// <summary>
		/// Longest report rendering allowed, in seconds.
		/// </summary>
		public int RenderingLimitSec { get; set; }

		/// <summary>
		/// In a batch edit, whether the processing limit is applied to the applications.
		/// </summary>
		public bool ProcessingLimitSelected { get; set; }

		/// <summary>
		/// In a batch edit, whether the rendering limit is applied to the applications.
		/// </summary>
		public bool RenderingLimitSelected { get; set; }

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/ReportQuotaControl.ascx"; }
		}

		/// <summary>
		/// Unset limits read as 0.
		/// </summary>
		public override void Load(ApplicationSettings appSettings)
		{
			ProcessingLimitSec = m_ReadInt(appSettings.GetValue(PROCESSING_LIMIT));
			RenderingLimitSec = m_ReadInt(appSettings.GetValue(RENDERING_LIMIT));
		}

		/// <summary>
		/// Sets both limits; the caller commits the settings with Update.
		/// </summary>
		public override void Save(ApplicationSettings appSettings)
		{
			appSettings.SetValue(PROCESSING_LIMIT, ProcessingLimitSec);
			appSettings.SetValue(RENDERING_LIMIT, RenderingLimitSec);
		}

		/// <summary>
		/// The selected limits, keyed by their settings keys.
		/// </summary>
		public override IEnumerable<KeyValuePair<string, object>> GetBatchProperties()
		{
			if (ProcessingLimitSelected)
				yield return new KeyValuePair<string, object>(PROCESSING_LIMIT, ProcessingLimitSec);
			if (RenderingLimitSelected)
				yield return new KeyValuePair<string, object>(RENDERING_LIMIT, RenderingLimitSec);
		}

		/// <summary>
		/// Sets the limits found in the batch properties; the others stay as they are.
		/// </summary>
		public override void SaveBatchProperties(Dictionary<string, object> dicProperties, ApplicationSettings appSettings)
		{
			object oValue;
			if (dicProperties.TryGetValue(PROCESSING_LIMIT, out oValue))
				appSettings.SetValue(PROCESSING_LIMIT, m_ReadInt(oValue));
			if (dicProperties.TryGetValue(RENDERING_LIMIT, out oValue))
				appSettings.SetValue(RENDERING_LIMIT, m_ReadInt(oValue));
		}

		private static int m_ReadInt(object oValue)
		{
			if (oValue == null || oValue is DBNull)
				return 0;
			return Convert.ToInt32(oValue, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
