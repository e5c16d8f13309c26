/*
 * Page base exposing the PointsOfInterest language module through Lang, which looks it up lazily,
 * caches it and returns null if the lookup throws.
 */
using System;

using Privitix.Web.UI;
using WelmeRel.Online.Directory;
using WelmeRel.Online;

namespace WelmeRel.PointsOfInterest.Controls
{
	public class POIForm : PageBase
	{
		public Privitix.Localization.Language.Module Lang
		{
			get
			{
				try
				{
					if (m_lang == null)
						m_lang = WebContext.Locale.Lang["PointsOfInterest"];
				}
				catch (Exception) { }
				return m_lang;
			}
		}
		Privitix.Localization.Language.Module m_lang = null;
	}
}
