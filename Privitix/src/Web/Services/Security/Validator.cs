/*
 * Base class for request validators. Each subclass decides from the HTTP request and a dictionary
 * of named request values, and ValidatingParams holds string settings for the subclass.
 */
namespace Privitix.Web.Services.Security
{
	using System.Web;
	using System.Collections;
	using System.Collections.Specialized;
	using Privitix.Directory;
	using NLog;

	public abstract class Validator
	{
		private StringDictionary m_valParams = new StringDictionary();

		public StringDictionary ValidatingParams
		{
			get 
			{
				return m_valParams;
			}
			set 
			{
				m_valParams = value;
			}
		}

		public abstract bool Validate(HttpRequest httpReq, IDictionary requestParameters);
	}
}
