// Stand-in for the Jayrock JSON-RPC library, written for this project from its callers; not the original library.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Jayrock.Services;
using Jayrock.Web;

namespace Jayrock.JsonRpc.Web
{
	/// <summary>
	/// HTTP handler that serves JSON-RPC calls to the [JsonRpcMethod] methods of the deriving class.
	/// POST: the body is { "id": .., "method": "Name", "params": [..] or {..} }; array params go to
	/// the parameters by position, object params by name (case ignored); missing ones get their
	/// default. GET (Idempotent methods only): the method is the path after the handler
	/// (Handler.ashx/Name) or the "method" query value, and the other query values are the named
	/// params. The reply is { "id": .., "result": .. } or, when anything fails,
	/// { "id": .., "error": JsonRpcError.FromException(..) }, always with status 200.
	/// </summary>
	public abstract class JsonRpcHandler : HttpHandlerBase
	{
		public override void ProcessRequest()
		{
			HttpRequest request = Context.Request;
			object id = null;
			JsonObject joResponse;
			try
			{
				string strMethod;
				object args;
				bool bGet = string.Equals(request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase);
				if (bGet)
				{
					strMethod = (request.PathInfo ?? string.Empty).Trim('/');
					if (strMethod.Length == 0)
						strMethod = request.QueryString["method"];
					JsonObject joArgs = new JsonObject();
					foreach (string strKey in request.QueryString.AllKeys)
					{
						if (strKey != null && strKey != "method")
							joArgs.Put(strKey, request.QueryString[strKey]);
					}
					args = joArgs;
				}
				else
				{
					string strBody;
					using (StreamReader input = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
						strBody = input.ReadToEnd();
					JsonObject joRequest = JsonConvert.Import(strBody) as JsonObject;
					if (joRequest == null)
						throw new FormatException("The JSON-RPC request must be a JSON object.");
					id = joRequest["id"];
					strMethod = joRequest["method"] as string;
					args = joRequest["params"];
				}
				joResponse = Invoke(id, strMethod, args, bGet);
			}
			catch (Exception e)
			{
				joResponse = CreateResponse(id, null, JsonRpcError.FromException(e));
			}

			WriteResponse(joResponse);
		}

		/// <summary>
		/// Writes the { "id", "result" | "error" } reply as the JSON body of the response. A handler
		/// whose methods write the response themselves overrides it.
		/// </summary>
		protected virtual void WriteResponse(JsonObject joResponse)
		{
			HttpResponse response = Context.Response;
			response.ContentType = "application/json";
			response.ContentEncoding = new UTF8Encoding(false);
			JsonTextWriter writer = new JsonTextWriter(response.Output);
			new ExportContext().Export(joResponse, writer);
			writer.Flush();
		}

		private JsonObject Invoke(object id, string strMethod, object args, bool bGet)
		{
			if (string.IsNullOrEmpty(strMethod))
				throw new ArgumentException("No method name supplied for this request.");
			MethodInfo method = ServiceClass.FromType(GetType()).FindMethod(strMethod);
			if (method == null)
				throw new MissingMethodException(GetType().FullName, strMethod);
			if (bGet && !ServiceClass.IsIdempotent(method))
				throw new InvalidOperationException("The method " + strMethod + " may not be called with HTTP GET.");

			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			bool[] arrSupplied = new bool[parameters.Length];
			JsonArray positional = args as JsonArray;
			JsonObject named = args as JsonObject;
			if (positional != null)
			{
				for (int i = 0; i < parameters.Length && i < positional.Count; i++)
				{
					arguments[i] = ImportArgument(parameters[i].ParameterType, positional[i]);
					arrSupplied[i] = true;
				}
			}
			else if (named != null)
			{
				foreach (string strName in named.Names)
				{
					for (int i = 0; i < parameters.Length; i++)
					{
						if (!arrSupplied[i] && string.Equals(parameters[i].Name, strName, StringComparison.OrdinalIgnoreCase))
						{
							arguments[i] = ImportArgument(parameters[i].ParameterType, named[strName]);
							arrSupplied[i] = true;
							break;
						}
					}
				}
			}
			else if (args != null)
			{
				throw new FormatException("The JSON-RPC params must be an array or an object.");
			}

			for (int i = 0; i < parameters.Length; i++)
			{
				if (arrSupplied[i])
					continue;
				if (parameters[i].HasDefaultValue)
					arguments[i] = parameters[i].DefaultValue;
				else if (parameters[i].ParameterType.IsValueType)
					arguments[i] = Activator.CreateInstance(parameters[i].ParameterType);
			}

			object result;
			try
			{
				result = method.Invoke(this, arguments);
			}
			catch (TargetInvocationException e)
			{
				return CreateResponse(id, null, JsonRpcError.FromException(e.InnerException ?? e));
			}
			return CreateResponse(id, result, null);
		}

		/// <summary>Converts an untyped JSON value to the parameter type.</summary>
		private static object ImportArgument(Type type, object value)
		{
			return JsonConvert.Import(type, JsonConvert.ExportToString(value));
		}

		private static JsonObject CreateResponse(object id, object result, object error)
		{
			JsonObject response = new JsonObject();
			response.Put("id", id);
			if (error != null)
				response.Put("error", error);
			else
				response.Put("result", result);
			return response;
		}
	}
}
