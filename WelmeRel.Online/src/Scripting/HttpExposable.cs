/*
 * Gives scripts HTTP GET and POST calls. It keeps the status code, status name and response body
 * of the last completed call in fields, which the read-only properties return. Each call stores
 * the result's key twice, cast to a number and formatted as text, and stores the result's value as
 * the body. The fields persist on the instance, so the properties always reflect the most recent
 * call that completed.
 */
using Privitix.Threading;
using Privitix.Web;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("http")]
	public class HttpExposable : Exposable
	{
		public HttpExposable()
		{
		}
	
		[EditorDescription("http.GET() - performs a http get request.\r\nParameters: URL ('http://...') and query string ('key1=value1&key2=value2...').\r\nWill set http.statusCode and http.response after a successful request.", 
			"<b>http.GET()</b>\r\n\r\nPerforms a http get request.\r\nParameters:" +
			"\r\n- strURL - url for the request ('http://...') " +
			"\r\n- strQS - query string ('key1=value1&key2=value2...').\r\n" +
			"\r\nAfter a successful request, variables <i>http.statusCode</i> and <i>http.response</i> will contain corresponding values.")]
		public void GET(string strURL, string strQS)
		{
            using (TimedLock.Lock(new object(), "Timeout expired."))
            {
                // The fields below are assigned only after this returns. If the request throws,
                // the values from the previous call remain.
                var result = Privitix.Web.Http.Request.Get(strURL, strQS);
                // The same key feeds statusCode as an int and statusMessage through its "G"
                // format.
                m_dblStatusCode = (int) result.Key;
                m_strStatusMessage = result.Key.ToString("G");
                m_strResponse = result.Value;
            }
		}
	
		[EditorDescription("http.POST() - performs a http post request.\r\nParameters: URL ('http://...') and post request body.\r\nWill set http.statusCode and http.response after a successful request.",
			"<b>http.POST()</b>\r\n\r\nPerforms a http post request.\r\nParameters:" +
			"\r\n- strURL - url for the request ('http://...')" +
			"\r\n- strBody - post request body." +
			"\r\nAfter a successful request, variables <i>http.statusCode</i> and <i>http.response</i> will contain corresponding values.")]
		public void POST(string strURL, string strBody)
		{
            using (TimedLock.Lock(new object(), "Timeout expired."))
            {
                // Same handling as GET, but the second argument is sent as the request body.
                var result = Privitix.Web.Http.Request.Post(strURL, strBody);
                m_dblStatusCode = (int) result.Key;
                m_strStatusMessage = result.Key.ToString("G");
                m_strResponse = result.Value;
            }
		}


        [ReadOnlyProperty]
		[EditorDescription("Stores status code obtained by last successful request.")]
		public double statusCode
		{
			get
			{
				// Exposed as a double for the script engine, although only int values are ever
				// stored.
				return m_dblStatusCode;
			}
		}

		[ReadOnlyProperty]
		[EditorDescription("Stores status code obtained by last successful request.")]
		public string statusMessage
		{
			get
			{
				return m_strStatusMessage;
			}
		}

		[CustomEditorInputElement(EditorInputElement.TextArea)]
		[ReadOnlyProperty]
		[EditorDescription("Stores response string obtained by last get reuqest.")]
		public string response
		{
			get
			{
				// Holds the body from the last GET or POST, not only GET.
				return m_strResponse;
			}
		}


        /// <summary>
        /// Initial values until the first request completes: 0, null and null.
        /// </summary>
        private double m_dblStatusCode = 0.0;
        private string m_strStatusMessage = null;
		private string m_strResponse = null;
	}
}
