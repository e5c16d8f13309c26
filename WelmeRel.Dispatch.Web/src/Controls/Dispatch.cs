/*
 * Gives pages a Lang property that looks up the "Dispatch" language module from the current locale
 * once and caches it.
 */
using static Privitix.Localization.Language;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Privitix.Web.UI;

namespace WelmeRel.Dispatch.Web.Controls
{
    public class Dispatch : PageBase
    {
        private Module m_lang = null;
        public Module Lang
        {
            get
            {
                // A failed lookup is swallowed and leaves null, so the next read retries and may
                // return null.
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
