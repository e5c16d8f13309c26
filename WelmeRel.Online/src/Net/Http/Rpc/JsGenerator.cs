/*
 * Builds JavaScript for browser clients from the handler registry and the push publisher
 * repository. JsDepsGenerator emits one goog.addDependency line that lists every push or RPC
 * namespace, with a version query set to the highest registered version, so the URL changes
 * whenever any version rises. JsRpcProxyGenerator writes one self-running function per handler,
 * defining WelmeRel.Server.Rpc.<namespace> with a function per RPC method and optional type
 * information. It then writes a second section of redirect objects under WelmeRel.Server.<old
 * namespace>, which log a warning and forward to the new functions. Every proxy comes from text
 * templates filled by placeholder replacement.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Privitix;
using Privitix.Web;

using Privitix.Validation.Framework;

using WelmeRel.Online.Net.Http.Push;

using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace WelmeRel.Online.Net.Http.Rpc
{
	public static class JsDepsGenerator
	{
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// strBase fills {1} and the highest version fills {0}. For example, publishers A 1.2 and B
		/// 2.0 with base "/app/" give
		/// goog.addDependency('/app/Services/proxy.ashx?type=push&amp;v=2.0',
		/// ['WelmeRel.Server.Push.A','WelmeRel.Server.Push.B'], ['WelmeRel.Server']);
		/// </summary>
		public static StringBuilder GeneratePushDeps(string strBase)
		{
			StringBuilder o_SB = new StringBuilder("// WelmeRel.Server.Push \n");

			try
			{
				List<MessagePublisher> lstPublishers = new List<MessagePublisher>(MessagePublisherRepository.GetAll());
				// With no publishers, only the header comment line is returned.
				if (lstPublishers.Count > 0)
				{
					o_SB.Append("goog.addDependency('{1}Services/proxy.ashx?type=push&v={0}', [");
					// Starts at 0.0, so the first publisher with any higher version replaces it.
					Version maxVersion = new Version();
					foreach (MessagePublisher publisher in lstPublishers)
					{
						o_SB.Append("'WelmeRel.Server.Push." + publisher.Namespace + "',");

						if (publisher.Version > maxVersion)
							maxVersion = publisher.Version;
					}
					// Drops the comma left after the last namespace.
					o_SB.Length = o_SB.Length - 1;
					o_SB.Append("], ['WelmeRel.Server']);\n");

					// Placeholders are filled only after all names are appended. Any exception is
					// logged, and whatever text was built so far is returned, which always
					// includes the header comment.
					o_SB = new StringBuilder(string.Format(o_SB.ToString(), maxVersion, strBase));
				}
			}
			catch (Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(), x);
			}

			return o_SB;
		}

		/// <summary>
		/// Same shape as GeneratePushDeps, but over the RPC handler registry; an error while
		/// building the registry is caught and logged here too.
		/// </summary>
		public static StringBuilder GenerateRpcDeps(string strBase)
		{
			StringBuilder o_SB = new StringBuilder("// WelmeRel.Server.Rpc \n");

			try
			{
				List<HandlerInfo> lstHandlers = new List<HandlerInfo>(HandlerFactory.GetHandlerInfo());
				if (lstHandlers.Count > 0)
				{
					o_SB.Append("goog.addDependency('{1}Services/proxy.ashx?type=rpc&v={0}', [");
					Version maxVersion = new Version();
					foreach (HandlerInfo handlerInfo in lstHandlers)
					{
						o_SB.Append("'WelmeRel.Server.Rpc."+handlerInfo.Namespace+"',");

						if (handlerInfo.Version > maxVersion)
							maxVersion = handlerInfo.Version;
					}
					o_SB.Length = o_SB.Length - 1;
					o_SB.Append("], ['WelmeRel.Server']);\n");

					o_SB = new StringBuilder(string.Format(o_SB.ToString(), maxVersion, strBase));
				}
			}
			catch (Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(), x);
			}

			return o_SB;
		}
	}

	public class JsRpcProxyGenerator
	{
		/// <summary>
		/// Written before the proxies; any error while writing it, including the base-URL lookup,
		/// is swallowed, and generation continues.
		/// </summary>
		static private readonly string PROXY_HEADER =
@"
// 
// RPC BASE URL: <<RPCBASEURL>>
//
";

		#region Proxy for WelmeRel.Server.Rpc namespaces
		/// <summary>
		/// The "|| {}" guards reuse an existing object, so the generated members are added to
		/// whatever the page already defined under that name.
		/// </summary>
		static private readonly string PROXY_TEMPLATE =
@"
(function() {
	if (typeof WelmeRel == 'undefined') WelmeRel = {};
	WelmeRel.Server = WelmeRel.Server || {};
	WelmeRel.Server.Rpc = WelmeRel.Server.Rpc || {};

	WelmeRel.Server.Rpc.<<NAMESPACE>> = WelmeRel.Server.Rpc.<<NAMESPACE>> || {};

	var self = WelmeRel.Server.Rpc.<<NAMESPACE>>;
	self.url = '<<URL>>';
	self.version = '<<VERSION>>';

<<METHODS>>

	<<METADATA>>
	return self;
})();
";

		public static void GenerateProxy(Stream stream, Uri uri)
		{
			try
			{
				byte[] b = Encoding.UTF8.GetBytes(PROXY_HEADER.Replace("<<RPCBASEURL>>", Privitix.Web.Environment.GetRpcServiceBaseURL()));
				stream.Write(b, 0, b.Length);
			}
			catch { }

			StringBuilder sb = new StringBuilder();

			foreach (HandlerInfo handlerInfo in HandlerFactory.GetHandlerInfo())
			{
				// Only the exact namespace "System" is left out of the proxies.
				if (handlerInfo.Namespace == "System") continue;
				// The builder accumulates all handlers, and each Replace below scans the whole
				// text. This works only because each template's placeholders are filled before the
				// next template is appended.
				sb.Append(PROXY_TEMPLATE);

				string strNamespace = handlerInfo.Namespace;
				// The host part of the request URI (scheme, host and port) is joined with the
				// listener prefix, "rpc/" and the namespace, so the proxy posts back to the server
				// that served it.
				string strUrl = uri.GetLeftPart(UriPartial.Authority) + GenericHttpListenerBase.BASE_LISTENING_PREFIX + "rpc/" + strNamespace;
				string strMethods = m_buildMethodBlock(handlerInfo);
				string strMetaData = m_buildMetaDataBlock(handlerInfo);

				sb.Replace("<<NAMESPACE>>", strNamespace);
				sb.Replace("<<URL>>", strUrl);
				sb.Replace("<<METHODS>>", strMethods);
				sb.Replace("<<METADATA>>", strMetaData);
				sb.Replace("<<VERSION>>", handlerInfo.Version.ToString());
			}

			// All RPC proxies go out in a single write, after which the redirect section is
			// appended to the same stream.
			byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
			stream.Write(bytes, 0, bytes.Length);

			// Add proxy support for Migrated Services
			m_generateMigratedServicesProxy(stream);
		}

		static private string m_buildMethodBlock(HandlerInfo handlerInfo)
		{
			StringBuilder sb = new StringBuilder();
			HandlerReflector reflector = handlerInfo.Reflector;
			HandlerReflector.RpcMethod[] methods = reflector.GetMethods();
			foreach (HandlerReflector.RpcMethod method in methods)
			{
				System.Reflection.ParameterInfo[] parameters = method.GetParameters();
				List<string> lstParams = new List<string>();
				List<string> lstParamsInObject = new List<string>();
				foreach (System.Reflection.ParameterInfo param in parameters)
				{
					// A first parameter named exactly appId is left out of both the JS signature
					// and the argument object. For example, a method (appId, name, count) becomes
					// function(name, count) sending {name: name, count: count}.
					if (!((param.Position == 0) && param.Name == "appId"))
					{
						lstParams.Add(param.Name);
						lstParamsInObject.Add(string.Format("{0}: {0}", param.Name)); //{a:a, b:b}
					}
				}

				// Handlers deriving from FileExportRpcHandler go through callFileExport with a
				// trailing true; all others go through WelmeRel.Server.call.
				if (typeof(FileExportRpcHandler).IsAssignableFrom(handlerInfo.Reflector.ReflectingType))
				{
					sb.AppendLine("	self." + method.Name + " = function(" + String.Join(", ", lstParams.ToArray()) + ") {");
					sb.AppendLine("		return WelmeRel.Server.callFileExport(self.url, '" + method.Name + "', {" + String.Join(", ", lstParamsInObject.ToArray()) + "}, true);");
					sb.AppendLine("	};");
					sb.AppendLine();
				}
				else
				{
					sb.AppendLine("	self." + method.Name + " = function(" + String.Join(", ", lstParams.ToArray()) + ") {");
					sb.AppendLine("		return WelmeRel.Server.call(self.url, '" + method.Name + "', {" + String.Join(", ", lstParamsInObject.ToArray()) + "});");
					sb.AppendLine("	};");
					sb.AppendLine();
				}
			}
			// An empty char array makes TrimEnd strip trailing white space, removing the blank
			// line after the last method.
			return sb.ToString().TrimEnd(new char[] { });
		}

		/// <summary>
		/// Returns an empty string when the handler has no validation metadata, leaving the
		/// placeholder line blank.
		/// </summary>
		static private string m_buildMetaDataBlock(HandlerInfo handlerInfo)
		{
			StringBuilder sb = new StringBuilder();
			HandlerReflector reflector = handlerInfo.Reflector;
			Dictionary<Type, List<TypeDescription>> metadata = reflector.GetValidationMetaData();
			if (metadata.Count > 0)
			{
				sb.AppendLine("/* Information for all data transfer types used by this Web Service Proxy added to Server global TypeInformation map. */");
				sb.AppendLine("WelmeRel.Server.TypeInformation = WelmeRel.Server.TypeInformation || {};");
				sb.AppendLine();
				foreach (KeyValuePair<Type, List<TypeDescription>> pair in metadata)
				{
					using (System.IO.StringWriter writer = new System.IO.StringWriter())
					{
						JsonTextWriter jsonWriter = new JsonTextWriter(writer) { PrettyPrint = true };
						JsonConvert.Export(pair.Value, jsonWriter);
						// Each entry is keyed in the client map by the type's ToString text.
						sb.AppendLine("WelmeRel.Server.TypeInformation[\"" + pair.Key + "\"] = " + System.Environment.NewLine + jsonWriter + ";");
						sb.AppendLine();
					}
				}
			}
			return sb.ToString().TrimEnd(new char[] { });
		}
		#endregion

		#region Proxy for WelmeRel.Server namespaces

		static private readonly string MIGRATED_SERVICES_PROXY_HEADER =
@"
// 
// MIGRATED Services redirect to RPC services
//
";

		static private readonly string MIGRATED_SERVICES_PROXY_TEMPLATE =
@"
(function() {
	if (typeof WelmeRel == 'undefined') WelmeRel = {};
	WelmeRel.Server = WelmeRel.Server || {};

	WelmeRel.Server.<<NAMESPACE>> = WelmeRel.Server.<<NAMESPACE>> || {};

	var self = WelmeRel.Server.<<NAMESPACE>>;

<<METHODS>>

	return self;
})();
";

		// Similar to GenerateProxy but for Migrated Services
		static private void m_generateMigratedServicesProxy(Stream stream)
		{
			// As with the RPC header, errors writing this header are swallowed.
			try
			{
				byte[] b = Encoding.UTF8.GetBytes(MIGRATED_SERVICES_PROXY_HEADER);
				stream.Write(b, 0, b.Length);
			}
			catch { }

			StringBuilder sb = new StringBuilder();

			// Back-compat proxies for the migrated services are created here
			// so that the services actually can still be used from old code.
			foreach (HandlerInfo handlerInfo in HandlerFactory.GetHandlerInfo())
			{
				// A class-level MigratedServiceAttribute makes every RPC method of this handler
				// migrated, whatever its own attributes say.
				bool bMigratedNamespace = handlerInfo.Reflector.MigratedService;
				// Extract a dictionary of migratedNamespaces and methods that should be deprecated
				Dictionary<string, List<HandlerReflector.RpcMethod>> diDeprecatedMethods = new Dictionary<string, List<HandlerReflector.RpcMethod>>();
				foreach (HandlerReflector.RpcMethod method in handlerInfo.Reflector.GetMethods())
				{
					if (bMigratedNamespace || method.MigratedService)
					{
						string strDeprecatedNamespace = handlerInfo.Namespace;
						// A method-level DeprecatedNamespace wins. Otherwise the redirect uses the
						// handler's current namespace under WelmeRel.Server.
						if (! string.IsNullOrEmpty(method.DeprecatedNamespace)) strDeprecatedNamespace = method.DeprecatedNamespace;

						// Methods are grouped by their old namespace, and each group becomes one
						// redirect object. On a migrated class Orders, method A with no
						// DeprecatedNamespace lands under WelmeRel.Server.Orders, and method B
						// marked "Legacy" lands under WelmeRel.Server.Legacy.
						if (!diDeprecatedMethods.ContainsKey(strDeprecatedNamespace))
							diDeprecatedMethods[strDeprecatedNamespace] = new List<HandlerReflector.RpcMethod>();

						diDeprecatedMethods[strDeprecatedNamespace].Add(method);
					}
				}

				// Iterate over the dictionary and generate all back-compat proxies
				foreach (KeyValuePair<string, List<HandlerReflector.RpcMethod>> pair in diDeprecatedMethods)
				{
					string strDeprecatedNamespace = pair.Key;
					List<HandlerReflector.RpcMethod> methods = pair.Value;

					// Uses the same append-then-replace pattern as GenerateProxy, so each template
					// is fully filled before the next one is appended.
					sb.Append(MIGRATED_SERVICES_PROXY_TEMPLATE);

					string methodsBlock = m_buildMigratedMethodBlock(methods, handlerInfo.Namespace, strDeprecatedNamespace);

					sb.Replace("<<NAMESPACE>>", strDeprecatedNamespace);
					sb.Replace("<<METHODS>>", methodsBlock);
				}
			}

			byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		// Similar to m_buildMethodBlock but for Migrated Services
		static private string m_buildMigratedMethodBlock(List<HandlerReflector.RpcMethod> methods, string strNamespace, string strDeprecatedNamespace)
		{
			StringBuilder sb = new StringBuilder();
			foreach (HandlerReflector.RpcMethod method in methods)
			{
				List<string> lstParams = new List<string>();
				System.Reflection.ParameterInfo[] parameters = method.GetParameters();
				foreach (System.Reflection.ParameterInfo param in parameters)
				{
					if (!((param.Position == 0) && param.Name == "appId"))
					{
						lstParams.Add(param.Name);
					}
				}

				// Doubled braces produce a literal "{" in the generated function.
				sb.AppendLine(string.Format("	self.{0} = function({1}) {{", method.Name, string.Join(", ", lstParams.ToArray())));
				// Calls logWarning from the page's script. For handler Orders, old namespace
				// Legacy and method B, the message reads "WelmeRel.Server.Legacy.B is obsolete,
				// use WelmeRel.Server.Rpc.Orders.B instead!"
				sb.AppendLine(string.Format("		logWarning('WelmeRel.Server.{1}.{2} is obsolete, use WelmeRel.Server.Rpc.{0}.{2} instead!');", strNamespace, strDeprecatedNamespace, method.Name));
				// Forwards the arguments by position; the list drops appId the same way as the RPC
				// proxy, so the order matches that proxy's signature.
				sb.AppendLine(string.Format("		return WelmeRel.Server.Rpc.{0}.{1}({2});", strNamespace, method.Name, string.Join(", ", lstParams.ToArray())));
				sb.AppendLine("	};");
				sb.AppendLine();
			}

			return sb.ToString().TrimEnd(new char[] { });
		}
		#endregion
	}
}
