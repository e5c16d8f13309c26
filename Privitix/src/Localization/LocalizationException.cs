/*
 * Localization exception that derives a lookup key from its runtime type name and can log a chain
 * of inner exceptions.
 */
using System;
using NLog;

namespace Privitix.Localization
{
	/// <summary>
	/// The base class for all localization exceptions.
	/// </summary>
	public class LocalizationException : System.Exception
	{
		private string m_strLangKey;

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public static void LogInnerExceptions( System.Exception ex )
		{
			for( ; ex != null; ex = ex.InnerException )
			{
				m_nlog.ErrorException( ex.GetType().ToString(), ex );
			}
		}

		public LocalizationException( string strMessage )
			: base( strMessage )
		{
			// For this class the key becomes "EX_LOCALIZATIONEXCEPTION"; a subclass gets its own
			// type name instead.
			m_strLangKey = "EX_" + this.GetType().Name.ToUpper();
		}

		public LocalizationException( string strMessage, System.Exception exInner )
			: base( strMessage, exInner )
		{
		}
	}
}
