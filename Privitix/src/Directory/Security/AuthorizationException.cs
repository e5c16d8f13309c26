/*
 * Reports denied authorization. Its constructors pass a message with an optional language key or
 * inner exception on to DirectoryException.
 */
using System;

namespace Privitix.Directory.Security
{
	[Serializable]
	public class AuthorizationException : DirectoryException
	{
		public AuthorizationException(String strMessage)
			: base(strMessage)
		{
		}

		public AuthorizationException(String strMessage, String strLangKey)
			: base(strMessage, strLangKey)
		{
		}

		#region Predefined LangKeys
		/// <summary>
		/// Each key's string value equals its field name, ready to pass as strLangKey.
		/// </summary>
		public static class PredefinedLangKeys
		{
			public static readonly String EX_AUTHORIZATION_INSUFFICIENT_RIGHTS = "EX_AUTHORIZATION_INSUFFICIENT_RIGHTS";
			public static readonly String EX_ITEM_NOT_FOUND_IN_APP = "EX_ITEM_NOT_FOUND_IN_APP";
		}

		#endregion


		#region Constructor Implementation
		public AuthorizationException(String strMessage, Exception innerException)
			: base(strMessage, innerException)
		{
		}
		#endregion
	}
}
