/*
 * Serves JSON-RPC calls over HTTP. Requests come from a POST body or from a GET URL and its query
 * string, and the named method on the subclass is found and called through Reflector(). The JSON
 * (or JSONP) reply is written into an in-memory buffer, compressed with gzip or deflate when the
 * client accepts it, and copied to the HTTP response only once it is complete. ProcessRequest
 * drives the sequence: it stores the context, sets headers, parses, invokes and writes, and turns
 * any failure into an error reply. The stored context is then reused by SessionID and
 * parseGETRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using NLog;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Ionic.Zlib;
using Privitix.Profiling;
using Privitix.Directory.Security;
using System.Text;

namespace WelmeRel.Online.Net.Http.Rpc 
{
	/// <summary>
	/// Abstract base whose subclasses supply the RPC methods. Methods are looked up by name in the
	/// reflector registered for this handler's Namespace.
	/// </summary>
	public abstract class RpcHandler : GenericHttpHandler
	{
		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// One shared instance, used only to decrypt the session cookie value in SessionID.
		/// </summary>
		private static readonly DAOCrypto crypto=new DAOCrypto();
		private static readonly string POST = "POST";
		private static readonly string GET = "GET";
		private static readonly string HEAD = "HEAD";
		
		/// <summary>
		/// -1 means the session ID has not been resolved yet. Any other value is cached for the
		/// life of this handler instance.
		/// </summary>
		private long m_lSessionID = -1;
		private HttpListenerContext m_context;
		
		protected HttpListenerContext Context
		{
			get{ return m_context; }
			set{ m_context = value; }
		}
		
		protected virtual Stream OutputStream
		{
			get; private set;
		}
		
		/// <summary>
		/// Resolved lazily from the session cookie of the current context: the value is trimmed and
		/// then decrypted. It stays -1 when there is no context, no cookie or a blank value, and in
		/// that case it is looked up again on the next access.
		/// </summary>
		protected long SessionID
		{
			get
			{
				if( m_lSessionID == -1 )
				{
					if( m_context != null && m_context.Request.Cookies["PrivitixSessionID"] != null )
					{
						string strSessionID = m_context.Request.Cookies["PrivitixSessionID"].Value;
						if( strSessionID != null && ( strSessionID = strSessionID.Trim() ) != string.Empty )
						{
							m_lSessionID = crypto.DecryptSessionID( strSessionID );
						}
					}
						
				}
				return m_lSessionID;
			}
		}
		
		/// <summary>
		/// Runs at the start of ProcessRequest, before any body bytes exist, so subclasses can add
		/// or replace headers here.
		/// </summary>
		protected virtual void SetupResponse(HttpListenerResponse response) 
		{
			response.Headers.Add("Cache-Control: no-cache");
			response.Headers.Add("Content-Type: application/json");
		}
		
		/// <summary>Prepares output stream depending on client's capability to receive compressed responses. 
		///It also sets the Content-Encoding response header accordingly</summary>
		private Stream SetupResponseStream(HttpListenerContext context, Stream stream)
		{
			string encoding = context.Request.Headers["Accept-Encoding"];
			// The checks are case-insensitive substring tests with gzip tested first, so "deflate,
			// gzip" selects gzip.
			if( !( string.IsNullOrEmpty( encoding ) ) && encoding.IndexOf( "gzip", StringComparison.InvariantCultureIgnoreCase ) > -1 )
			{
				context.Response.Headers.Add("Content-Encoding: gzip");
				// The compressor wraps the memory buffer, and its output is complete only after
				// disposal. ProcessRequest disposes the writer before reading the buffer for that
				// reason.
				OutputStream = new GZipStream( stream, CompressionMode.Compress );
				return OutputStream;
			} 
			else if( !( string.IsNullOrEmpty( encoding ) ) && encoding.IndexOf( "deflate", StringComparison.InvariantCultureIgnoreCase ) > -1 )
			{
				context.Response.Headers.Add("Content-Encoding: deflate");
				OutputStream = new DeflateStream( stream, CompressionMode.Compress );
				return OutputStream;
			}
			
			context.Response.Headers.Add("Content-Encoding: utf-8");
			// With no usable encoding, bytes pass straight into the buffer.
			OutputStream = stream;
			return OutputStream;
		}
		
		/// <summary>
		/// While false, ContentLength64 is set from the buffered body length before the bytes are
		/// sent.
		/// </summary>
		protected virtual bool UseChunkedTransferEncoding
		{
			get{ return false; }
		}
		
		protected virtual void BeforeProcessRequest(HttpListenerContext context)
		{
		}
		
		protected virtual void AfterProcessRequest(HttpListenerContext context)
		{
		}
		
		public override void ProcessRequest(HttpListenerContext context)
		{
			m_context = context;
			SetupResponse(context.Response);
			using(MemoryStream memStream = new MemoryStream())
			{
			// UTF-8 without a byte order mark, so the body starts directly with the JSON text or
			// the JSONP callback name.
			StreamWriter output = new StreamWriter(SetupResponseStream(context, memStream), new UTF8Encoding( false) );
			
			JsonObject request = null;
			JsonObject response = null;
			
			try
			{
				// Any exception from parsing, invocation or writing is turned into an error reply
				// on the same writer. Such replies have a null id.
				try
				{
					BeforeProcessRequest(context);
					string strJSONPCallback;
					
					using( StreamReader input = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding) )
					{
						request = parseRequest(context, input, out strJSONPCallback);
					}
					// A missing "method" gives null, which becomes empty and raises the error
					// below. A non-string value fails the cast and is reported through the catch.
					string strMethodName = (string)request["method"] ?? string.Empty;
					if (strMethodName.Length == 0)
						throw new RpcRuntimeException("No method name supplied for this request.");
					
					ProfilerManager.Profile("Rpc", Namespace + "." + strMethodName );
					// The round-trip scope covers both invocation and serialization of the result.
					using( new AutoRoundTrip( DAOFactory.PoolID.Rpc ) )
					{
						response = Invoke(request);
						writeResponse(response, output, strJSONPCallback);
					}
				}
				catch(Exception e)
				{
					object error = ProcessException(e, request);
					// No JSONP callback is passed here, so error replies are always plain JSON.
					JsonObject errResponse = createResponse(null, null, error);
					writeResponse(errResponse, output);
				}
			}
			finally
			{
				// Disposing the writer flushes it and closes any compression stream, writing the
				// final compressed block. Only after that does the buffer hold the whole body.
				output.Dispose();
				ProfilerManager.EndProfile("Rpc");
				Privitix.Directory.Session.EndSessionRoundTrip();
				// Buffering the whole body is what makes its exact length known for
				// ContentLength64.
				byte[] buff = memStream.ToArray();
				if( !UseChunkedTransferEncoding )
				{
					context.Response.ContentLength64 = buff.Length;
				}
				context.Response.OutputStream.Write(buff, 0, buff.Length );
			}
			}
			
			// Runs only after the buffered bytes have been written to the response stream.
			AfterProcessRequest(context);
		}
		
		/// <summary>
		/// Calls the reflected method for a parsed request and wraps its return value or error as a
		/// reply that echoes the request id.
		/// </summary>
		private JsonObject Invoke(JsonObject request)
		{
			if( request == null )
				throw new ArgumentNullException();

			object reqID     = request["id"];
			string strMethod = (string)request["method"];
			object response  = null;
			object error     = null;
			try
			{
				HandlerReflector.RpcMethod method = Reflector().GetMethod( strMethod );
				if (method == null)
					throw new MissingMethodException( Reflector().GetType().FullName, strMethod );
				
				object[] arguments      = null;
				string[] argumentNames  = null;
				object reqParams = request["params"];
				
				IDictionary hash = reqParams as IDictionary;
			
				// Named parameters arrive as a JsonObject (an IDictionary). They become parallel
				// arrays of names and values for method.Invoke.
				if (hash != null)
				{
					argumentNames = new string[hash.Count];
					hash.Keys.CopyTo(argumentNames, 0);
					arguments = new object[hash.Count];
					hash.Values.CopyTo(arguments, 0);
				}
				else
				{
					// Positional parameters arrive as object[] from readParameters. An absent
					// "params" means a call with no arguments.
					arguments = reqParams == null ? new object[0] : new List<object>((IEnumerable<object>) reqParams).ToArray();
				}
				
				// The round-trip "method" attribute is set to the method name only when the method
				// asks for it, and is reset to null otherwise.
				string strRoundTripMethod = method.ApplyRoundTripMethod ? method.Name : null;
				
				DAOFactory.SetRoundTripAttribute( "method", strRoundTripMethod );
				
				response = method.Invoke(this, arguments, argumentNames);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				// Unwrapping the reflection wrapper makes the reply and the log describe the
				// method's own exception.
				error = ProcessException( e.InnerException == null ? e : e.InnerException, request );
			}
			catch (MissingMethodException e)
			{
				error = ProcessException(e, request);
			}
			catch (System.Reflection.TargetParameterCountException e)
			{
				error = ProcessException(e, request);
			}
			catch(Exception e)
			{
				throw e;
			}
			
			// Only the three caught exception types produce an error reply carrying the request
			// id. Other exceptions reach ProcessRequest, whose reply has a null id.
			return createResponse(reqID, response, error);
		}
		
		
		/// <summary>
		/// The reply holds exactly one of "error" or "result". "result" is present even when the
		/// method returned null.
		/// </summary>
		protected static JsonObject createResponse(object id, object result, object error)
		{
			JsonObject response = new JsonObject();
			response["id"] = id;
			
			if( error != null ) response["error"] = error;
			else response["result"] = result;
			
			return response;
		}
		
		private JsonObject parseRequest(HttpListenerContext context, StreamReader input, out string strJSONPCallback )
		{
			strJSONPCallback = null;

			// The HTTP method is compared case-sensitively against the uppercase constants.
			if( context.Request.HttpMethod == POST )
				return parsePOSTRequest( input );
			else if ( context.Request.HttpMethod == GET || context.Request.HttpMethod == HEAD )
				return parseGETRequest( context, out strJSONPCallback );
			else
				throw new RpcRuntimeException( "Ubnsuported HttpMethod: " + context.Request.HttpMethod );
		}
			
			/// <summary>
			/// Any characters before the first '{' are discarded before JSON parsing starts.
			/// </summary>
			private JsonObject parsePOSTRequest(StreamReader input)
			{
			
			if (input == null)
				throw new ArgumentNullException("input");

			while (!input.EndOfStream && (char) input.Peek() != '{') input.Read();
		
			object reqParams = null;
			string strParamsBeforeMethod = null;
			JsonObject request = null;
			
			using (JsonReader reader = new JsonTextReader(input))
			{
				ImportContext importContext = new ImportContext();
				
				HandlerReflector.RpcMethod method = null;
				request = new JsonObject();
			
				// The body must be a JSON object. Members other than id, method and params are
				// skipped.
				reader.ReadToken(JsonTokenClass.Object);
			
				while (reader.TokenClass != JsonTokenClass.EndObject)
				{
					switch (reader.ReadMember())
					{
						case "id":
						{
							request["id"] = importContext.Import(reader);
							break;
						}
	
						case "method":
						{
							string methodName = reader.ReadString();
							request["method"] = methodName;
							// For an unknown name, method stays null and params given afterwards
							// are left out of the request. Invoke later reports the missing
							// method.
							method = Reflector().GetMethod(methodName);
							break;
						}
	
						case "params":
						{
							// Params given before the method are kept as JSON text and read once the method is known.
							if (method == null)
								strParamsBeforeMethod = JsonConvert.ExportToString(importContext.Import(reader));
							else
								reqParams = readParameters(method, reader, importContext);
							break;
						}
	
						default:
						{
							reader.Skip();
							break;
						}
					}
				}

				// Consumes the closing brace of the request object.
				reader.Read();

				// Example: {"params":[1,2],"method":"add"} stores "[1,2]" as text, then re-reads
				// it here with the types of add's parameters.
				if (strParamsBeforeMethod != null && method != null)
					reqParams = readParameters(method, new JsonTextReader(new StringReader(strParamsBeforeMethod)), importContext);
			}

			if (reqParams != null)
				request["params"] = reqParams;

			return request;
		}
		
		/// <summary>
		/// The method name comes from the last URL path segment, the id is always -1, and every
		/// non-empty query string value is passed as a named string argument. This includes the
		/// "jsonp" key itself.
		/// </summary>
		private JsonObject parseGETRequest( HttpListenerContext context, out string strJSONPCallback )
		{
			
			string callbackCandidate = context.Request.QueryString["jsonp"] == null ? string.Empty : Context.Request.QueryString["jsonp"].Trim();
			if( callbackCandidate != string.Empty )
			{
				if( !isCallbackName( callbackCandidate ) )
					throw new RpcRuntimeException( "Invalid jsonp callback name." );
				strJSONPCallback = callbackCandidate;
			}
			else
				strJSONPCallback = null;
			
			ImportContext importContext = new ImportContext();
			// Example: /rpc/getUser/ has "getUser/" as its last segment, which is trimmed to
			// "getUser".
			string methodName = context.Request.Url.Segments[ context.Request.Url.Segments.Length - 1 ].Trim( new char[] { '/' } );
			HandlerReflector.RpcMethod method = Reflector().GetMethod(methodName);
			
			JsonObject request = new JsonObject();
			request.Put( "id", -1 );
			request.Put( "method", method.Name );
		
			JsonObject qrPars = new JsonObject();
			foreach( string qrKey in context.Request.QueryString.AllKeys )
			{
				if( !string.IsNullOrEmpty( context.Request.QueryString[qrKey] ) )
					qrPars.Put( qrKey, context.Request.QueryString[qrKey] );
			}
			// The query values are serialized to JSON and read back so that readParameters can
			// convert them to the declared parameter types.
			using( StringReader sr = new StringReader( qrPars.ToString() ) )
            {
			using( JsonTextReader reader = new JsonTextReader( sr  ) )
			{
				object paramz = readParameters(method, reader, importContext);
				if (paramz != null)
					request.Put("params", paramz);
				
				return request;
			}
            }
		}

		/// <summary>
		/// Accepts dot-separated identifiers made of letters, digits, '_' or '$' that do not start
		/// with a digit. For example, "app.cb1" passes, while "1cb" and "a..b" fail.
		/// </summary>
		private static bool isCallbackName(string name)
		{
			foreach( string part in name.Split( '.' ) )
			{
				if( part.Length == 0 || char.IsDigit( part[0] ) )
					return false;
				foreach( char c in part )
				{
					if( !( char.IsLetterOrDigit( c ) || c == '_' || c == '$' ) )
						return false;
				}
			}
			return true;
		}

		private void writeResponse(JsonObject response, TextWriter output)
		{
			writeResponse( response, output, null );
		}
		
		protected virtual void writeResponse(JsonObject response, TextWriter output, string jsonpCallback)
		{
			if (response == null)
				throw new ArgumentNullException("response");
			
			if (output == null)
				throw new ArgumentNullException("output");

			// Wraps the JSON as callback(...) so that a script tag can consume the reply.
			if( jsonpCallback != null )
				output.Write( jsonpCallback + "(" );
			
			JsonWriter writer = new JsonTextWriter(output);
			ExportContext context = new ExportContext();
			context.Export(response, writer);
			
			if( jsonpCallback != null )
				output.Write( ")" );
		}
		
		/// <summary>
		/// Converts raw params into typed values using the method's declared parameters. An array
		/// gives object[], an object gives a JsonObject keyed by name, and a bare value gives a
		/// one-element array.
		/// </summary>
		private static object readParameters(HandlerReflector.RpcMethod method, JsonReader reader, ImportContext importContext)
		{
			reader.MoveToContent();
			System.Reflection.ParameterInfo[] parameters = method.GetParameters();
			
			if (reader.TokenClass == JsonTokenClass.Array)
			{
				// Positional parameters supplied as a JSON array.
				reader.Read();
				object[] arguments = new object[parameters.Length];
				// Missing trailing items leave nulls; for example, [5] for two parameters gives
				// {5, null}. StepOut then moves past any items beyond the parameter count and past
				// the closing bracket.
				for (int i = 0; i < parameters.Length && reader.TokenClass != JsonTokenClass.EndArray; i++)
					arguments[i] = importContext.Import(parameters[i].ParameterType, reader);
				reader.StepOut();
				return arguments;
			}
			else if (reader.TokenClass == JsonTokenClass.Object)
			{
				// Named parameters supplied as a JSON object.
				reader.Read();
				JsonObject arguments = new JsonObject();
				while (reader.TokenClass != JsonTokenClass.EndObject)
				{
					// Names are matched case-insensitively. A name that matches no parameter is
					// imported as an untyped value and kept.
					Type paramType = AnyType.Value;
					string paramName = reader.ReadMember();
					
					foreach( System.Reflection.ParameterInfo param in parameters )
					{
						if( String.Compare( param.Name, paramName, StringComparison.InvariantCultureIgnoreCase ) == 0 )
						{
							paramType = param.ParameterType;
							break;
						}
					}
					
					arguments.Put(paramName, importContext.Import( paramType, reader ) );
				}
				reader.Read();
				
				return arguments;
			}
			else
			{
				// Single positional parameter supplied without array or object
				// wrapper, so treat it at a value. This is not mentioned in
				// JSON-RPC specification anywhere but is convenient.
				return new object[] { importContext.Import(parameters.Length > 0 ? parameters[0].ParameterType : AnyType.Value, reader) };
			}
		}
		
		/// <summary>
		/// Session, authentication, authorization, validation and block exceptions are returned to
		/// the client without logging. Every other exception is logged with the request, recorded
		/// in the profiler and passed to TriggerProcessRequestError. All of them are converted to a
		/// JSON-RPC error object.
		/// </summary>
		protected virtual object ProcessException(Exception e, JsonObject request)
		{
			if( e is SessionExpiredException || e is SessionDoesNotExistException || e is AuthenticationException || e is AuthorizationException || e is Privitix.Validation.ValidationException || e is Privitix.DAO.BlockException)
			{
			}
			else
			{
				string sError = string.Format( "Request: {0}",request == null ? "{NULL}" : request.ToString() );
				
				m_nlog.ErrorException( sError, e );
				
				string strMethodName = request != null && request.Contains( "method" ) ? request[ "method" ].ToString() : "NULL";
				ProfilerManager.ProfileError( string.Format( "{0}.{1}(): '{2}'", Namespace, strMethodName, e.Message ) );
				TriggerProcessRequestError( e );
			}

			return Jayrock.JsonRpc.JsonRpcError.FromException(e);
		}

		#region Generated by RpcMethodGenerator
		private HandlerReflector _reflector;
		/// <summary>
		/// Fetched once per instance from HandlerFactory by Namespace, then cached for later
		/// lookups.
		/// </summary>
		internal HandlerReflector Reflector()
		{
			if( _reflector == null )
				_reflector = HandlerFactory.GetHandlerInfo( Namespace ).Reflector;
			return _reflector;
		}
		#endregion
	}
}
