using System;
using System.IO;
using System.Net;
using System.Text;
using Privitix.Web;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Base class for HTTP Handlers for uploading files.
	/// This will parse the contents of a HTTP POST Multipart Form and handle it according to the specified overrides.
	/// </summary>
	public abstract class FileImportRpcHandler : RpcHandler
	{
		/// <summary>
		/// Implement to process a multipart form. Form files are accessible via
		/// form.Files = name of input in upload form.
		/// Files in the Form.Files has the files that were included in the uploaded form.
		/// The name of the field in the form will be the key in the Form.Files dictionary.
		/// Form.Files["input_name"][0] will therefore be the HttpMultipartFormParser.FormFile object that
		/// corresponds to that uploaded file.
		/// </summary>
		/// <param name="form"></param>
		/// <returns></returns>
		protected abstract object ProcessFileForm(HttpMultipartFormParser.HttpForm form);

		/// <summary>
		/// Implement to setup output for responding to the file upload request.
		/// </summary>
		/// <param name="response"></param>
		protected override void SetupResponse(HttpListenerResponse response)
		{
			// The response goes back as HTML and is not cached, so each upload gets a fresh
			// result.
			response.Headers.Add("Cache-Control: no-cache");
			response.Headers.Add("Content-Type: text/html");
			response.Headers.Add("Content-Encoding: utf-8");
		}

		/// <summary>
		/// This method checks the request body for a multipart form and then uses the <see cref="HttpMultipartFormParser"/> to parse the form
		/// and extract the file contents. The output stream given in the HttpContext is then sent back to the client. 
		/// </summary>
		/// <param name="context">The http listener context.</param>
		public override void ProcessRequest(HttpListenerContext context)
		{
			try
			{
				object result = null;
				object error = null;

				try
				{
					// Context has to be set before SetupResponse and ProcessFileForm run, because
					// subclasses may read it.
					this.Context = context;

					this.SetupResponse(context.Response);

					HttpMultipartFormParser.HttpForm form;

					// Process the form
					if (HttpMultipartFormParser.TryParse(context.Request.InputStream, System.Text.Encoding.UTF8, out form))
					{
						// Only the form processing runs inside a round trip on the local pool.
						// Parsing and writing the response happen outside it.
						using (new AutoRoundTrip(DAOFactory.PoolID.Local, null, null))
							result = this.ProcessFileForm(form);
					}
					else
						throw new Exception("Could not parse file upload form");
				}
				catch (Exception x)
				{
					// There is no request id for an upload. The response is always written with id
					// "0".
					error = ProcessException(x, null/*request id*/);
				}

				// The response is written in both cases: with the result and no error, or with no
				// result and the processed error.
				using (StreamWriter writer = new StreamWriter(context.Response.OutputStream, Encoding.UTF8))
				{
					object arrResults = result;

					writeResponse(RpcHandler.createResponse("0", arrResults, error), writer, null/*strCallback*/);
				}
			}
			finally
			{
				// The response is closed in every case, even if writing it throws.
				context.Response.Close();
			}
		}
	}
}
