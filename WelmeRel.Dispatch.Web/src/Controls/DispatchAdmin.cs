/*
 * Gives admin pages the same cached "Dispatch" language module as the other page base; a failed
 * lookup is swallowed, so Lang may return null and each later read retries.
 */
using static Privitix.Localization.Language;
using System;
using Privitix.Web.UI;

namespace WelmeRel.Dispatch.Web.Controls
{

    public class DispatchAdmin : PageBase
    {
        private Module m_lang = null;
        public Module Lang
        {
            get
            {
                if (m_lang == null)
                {
                    try
                    {
                        m_lang = WebContext.Locale.Lang["Dispatch"];
                    }
                    catch (Exception)
                    {
                    }
                }

                return m_lang;
            }
        }
    }
}
