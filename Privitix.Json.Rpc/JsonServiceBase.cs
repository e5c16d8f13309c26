using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;
using Jayrock.Services;
using NLog;
using Privitix.Directory.Security;
using Privitix.Validation;
using Privitix.Web.Services.Security;
using Privitix.Web.Services.Validation;

namespace Privitix.Json.Rpc
{
	/// <summary>
	/// Base of the JSON-RPC services of the web applications (Services/&lt;Name&gt;.ashx). Each request
	/// runs in a DAO round trip, like a page, and the [ServiceSecurity] validators of the called
	/// method must accept the request, and its [Validate] arguments pass their rules, before the method runs.
	/// </summary>
	public abstract class JsonServiceBase : JsonRpcHandler
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override void ProcessRequest()
		{
			Privitix.DAO.DAOFactory.StartRoundTrip();
			try
			{
				object id = null;
				try
				{
					m_CheckServiceSecurity(out id);
				}
				catch (Exception e)
				{
					m_nlog.Warn("JSON-RPC request to {0} refused: {1}", GetType().FullName, e.Message);
					m_WriteError(id, e);
					return;
				}
				base.ProcessRequest();
			}
			finally
			{
				Privitix.Directory.Session.EndSessionRoundTrip();
				Privitix.DAO.DAOFactory.EndRoundTrip(GetType().Name);
			}
		}

		/// <summary>
		/// Runs the ServiceSecurity validators of the requested method with the values of the
		/// parameters they name; throws when one refuses. The request body is left for the handler.
		/// </summary>
		private void m_CheckServiceSecurity(out object id)
		{
			id = null;
			HttpRequest request = Context.Request;
			string strMethod;
			JsonArray positional = null;
			JsonObject named = null;

			if (string.Equals(request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
			{
				strMethod = (request.PathInfo ?? string.Empty).Trim('/');
				if (strMethod.Length == 0)
					strMethod = request.QueryString["method"];
				named = new JsonObject();
				foreach (string strKey in request.QueryString.AllKeys)
				{
					if (strKey != null && strKey != "method")
						named.Put(strKey, request.QueryString[strKey]);
				}
			}
			else
			{
				string strBody;
				Stream input = request.InputStream;
				using (StreamReader reader = new StreamReader(input, request.ContentEncoding ?? Encoding.UTF8, true, 1024, true))
				{
					strBody = reader.ReadToEnd();
				}
				input.Position = 0;

				JsonObject joRequest;
				try
				{
					joRequest = JsonConvert.Import(strBody) as JsonObject;
				}
				catch (Exception)
				{
					// A malformed request is answered by the handler.
					return;
				}
				if (joRequest == null)
					return;
				id = joRequest["id"];
				strMethod = joRequest["method"] as string;
				positional = joRequest["params"] as JsonArray;
				named = joRequest["params"] as JsonObject;
			}

			if (string.IsNullOrEmpty(strMethod))
				return;
			MethodInfo method = ServiceClass.FromType(GetType()).FindMethod(strMethod);
			if (method == null)
				return;

			ParameterInfo[] parameters = method.GetParameters();
			foreach (ServiceSecurityAttribute security in method.GetCustomAttributes(typeof(ServiceSecurityAttribute), true))
			{
				IList<object> validatingParams = security.ValidatorParameters;
				Dictionary<string, string> dRequestParameters = new Dictionary<string, string>();
				foreach (ParameterInfo parameter in parameters)
				{
					if (!validatingParams.Contains(parameter.Name))
						continue;

					object value = m_GetArgument(parameter, positional, named);
					if (value != null)
						dRequestParameters.Add(parameter.Name, Convert.ToString(value, CultureInfo.InvariantCulture));
				}

				if (!security.Validate(request, dRequestParameters))
				{
					throw new AuthorizationException(string.Format("Access to {0} was refused by {1}", strMethod, security.ValidatorType.Name));
				}
			}

			// [Validate]: the validatable arguments (view bags) must pass their validation rules.
			foreach (ValidateAttribute validate in method.GetCustomAttributes(typeof(ValidateAttribute), true))
			{
				Dictionary<string, object> dArguments = new Dictionary<string, object>();
				foreach (ParameterInfo parameter in parameters)
				{
					object value = m_GetArgument(parameter, positional, named);
					if (value != null)
						dArguments.Add(parameter.Name, JsonConvert.Import(parameter.ParameterType, JsonConvert.ExportToString(value)));
				}
				List<ValidationError> errors = new List<ValidationError>(validate.Validate(dArguments));
				if (errors.Count > 0)
					throw new ValidationException(errors);
			}
		}

		/// <summary>The raw JSON value of a parameter, from positional or named params; null when absent.</summary>
		private static object m_GetArgument(ParameterInfo parameter, JsonArray positional, JsonObject named)
		{
			if (positional != null)
				return parameter.Position < positional.Count ? positional[parameter.Position] : null;
			if (named != null)
			{
				foreach (string strName in named.Names)
				{
					if (string.Equals(strName, parameter.Name, StringComparison.OrdinalIgnoreCase))
						return named[strName];
				}
			}
			return null;
		}

		private void m_WriteError(object id, Exception e)
		{
			JsonObject joResponse = new JsonObject();
			joResponse.Put("id", id);
			joResponse.Put("error", JsonRpcError.FromException(e));

			HttpResponse response = Context.Response;
			response.ContentType = "application/json";
			response.ContentEncoding = new UTF8Encoding(false);
			JsonTextWriter writer = new JsonTextWriter(response.Output);
			new ExportContext().Export(joResponse, writer);
			writer.Flush();
		}
	}
}
