/*
 * Collects the script's reply as the response object: scripts set body and headers, and C# code
 * reads the headers back through the hidden GetHeaders method.
 */
using WelmeRel.Online.Scripting;
using System.Net;

namespace WelmeRel.WebServiceScript
{
    [TopEditorObject("response")]
    [EditorDescription("Response data")]
    public class HttpListenerResponseExposable : Exposable
    {
        #region attributes
        /// <summary>
        /// Starts empty, so a script that never sets body yields an empty string rather than null.
        /// </summary>
        private string m_strBody = string.Empty;
        private WebHeaderCollection m_headers = new WebHeaderCollection();
        #endregion

        #region properties
        [CustomEditorInputElement(EditorInputElement.Checkbox)]
        [EditorDescription("body - Request body.")]
        public string body
        {
            get { return m_strBody; }
            set { m_strBody = value; }
        }
        #endregion

        #region methods

        [EditorDescription("Sets header for the response")]
        public void  setHeader(string strName, string strValue)
        {
            // Set replaces any earlier value under the same name instead of adding a second one.
            m_headers.Set(strName, strValue);
        }

        [HiddenFromEditor]
        public WebHeaderCollection GetHeaders()
        {
            return m_headers;
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return base.toJSON();
        }

        #endregion
    }
}
