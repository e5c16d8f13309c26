/*
 * Captures an incoming HTTP request as the read-only request object for scripts. The internal
 * constructor copies the local flag, the whole body text and the raw query string out of the
 * listener request at once, so scripts never touch the live stream. A public constructor sets the
 * same fields directly for tests. The parsed query parameters are built on first access and then
 * cached.
 */
using System;
using WelmeRel.Online.Scripting;
using System.Net;
using System.IO;
using System.Web;
using System.Collections.Specialized;

namespace WelmeRel.WebServiceScript
{
    [TopEditorObject("request")]
    [EditorDescription("Request data")]
    public class HttpListenerRequestExposable : Exposable
    {
        #region attributes
        private readonly string m_strBody;
        private readonly string m_strQuery;
        private readonly bool m_bIsLocal;
        /// <summary>
        /// Null until queryParams is first read; afterwards it holds the parsed collection for the
        /// life of this object.
        /// </summary>
        private NameValueCollectionExposable m_params = null;
        #endregion

        #region methods
        internal HttpListenerRequestExposable(HttpListenerRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            m_bIsLocal = request.IsLocal;
            // read body data
            if (request.HasEntityBody)
            {
                // Disposing the reader also closes the request input stream, so the body is read
                // only here; StreamReader without an encoding decodes as UTF-8 unless a byte-order
                // mark says otherwise.
                using (StreamReader reader = new StreamReader(request.InputStream))
                {
                    m_strBody = reader.ReadToEnd();
                }
            }
            else
            {
                // A request without an entity body leaves body null rather than an empty string.
                m_strBody = null;
            }

            m_strQuery = request.Url.Query;
        }

        /// <summary>
        /// ctor for testing purpose.
        /// </summary>
        public HttpListenerRequestExposable(string strQuery, string strBody)
        {
            m_bIsLocal = false;
            m_strBody = strBody;
            m_strQuery = strQuery;
        }

        #endregion

        #region properties
        [CustomEditorInputElement(EditorInputElement.TextArea)]
        [EditorDescription("Request body.")]
        public string body
        {
            get { return m_strBody; }
        }

        [CustomEditorInputElement(EditorInputElement.Input)]
        [EditorDescription("Request query string.")]
        public string query
        {
            get { return m_strQuery; }
        }

        [EditorDescription("Represents a collection of query string parameters")]
        public NameValueCollectionExposable queryParams
        {
            get 
            {
                if (m_params == null)
                {
                    // Only the test constructor can leave the query null; Uri.Query gives an empty
                    // string when the URL has no query.
                    if (query == null) throw new ArgumentNullException("The query string is null.");
                    NameValueCollection nvc = HttpUtility.ParseQueryString(m_strQuery);
                    m_params = new NameValueCollectionExposable(nvc);
                }

                return m_params;
            }
        }

        [CustomEditorInputElement(EditorInputElement.Checkbox)]
        [EditorDescription("Local request")]
        public bool isLocal
        {
            get { return m_bIsLocal; }
        }
        #endregion

        [HiddenFromEditor]
        public override string toJSON()
        {
            return base.toJSON();
        }
    }
}
