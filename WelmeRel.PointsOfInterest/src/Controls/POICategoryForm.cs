/*
 * Page base whose Lang property looks up the PointsOfInterest language module once and caches it;
 * a failed lookup is swallowed and Lang returns null.
 */
using System;

using Privitix.Web.UI;

namespace WelmeRel.PointsOfInterest.Controls
{
	public class POICategoryForm : PageBase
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
