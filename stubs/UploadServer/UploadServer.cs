// Stand-in for the maker's upload web service (SendModificationRequest.asmx), which
// EditVoicepack/src/SendModificationService/SendModificationRequest.cs calls and which is
// absent here. A small HTTP server on 127.0.0.1 that answers the proxy's two calls of the upload
// wizard, SOAP 1.1 document/literal with Wrapped parameters, by handing them on to the project's
// own request store, ModReqDataHandler (EditVoicepackData/src/ModReqDataHandler.cs):
//   CanSendRequest(identifier, gvpFilename, gvpFileLength)
//     ModReqDataHandler.CanUpload(identifier): "" when the request may be sent, else the reason
//   Upload(type, comment, name, email, evpVersion, gvpFilename, gvpFileLength, modification)
//     ModReqDataHandler.NewRequest(...): stores the request (pending) in the data file and
//     answers its message
// An error (an unknown type, say) is answered as a SOAP fault with its message. The SOAP bodies
// are read and written by XmlSerializer from the same attributes as the proxy's.
//
// Usage: mono UploadServer.exe <port> <data file>   (the data file is the store's, made on the
// first upload; prints one line once it listens, then serves until it is stopped)
namespace EditVoicepack.UploadServer
{
	using System;
	using System.IO;
	using System.Net;
	using System.Xml;
	using System.Xml.Serialization;
	using EditVoicepack.Stubs;

	public class UploadServer
	{
		private const string ServiceNamespace = "http://service.example/FlightSimulator/EditVoicepack/";

		// The parameters and results of the two methods, as the proxy's attributes give them.
		private static XmlSerializer canSendRequestIn = Members("CanSendRequest",
			SoapEnvelope.Member("identifier", typeof(string), null), SoapEnvelope.Member("gvpFilename", typeof(string), null),
			SoapEnvelope.Member("gvpFileLength", typeof(uint), null));
		private static XmlSerializer canSendRequestOut = Members("CanSendRequestResponse", SoapEnvelope.Member("CanSendRequestResult", typeof(string), null));
		private static XmlSerializer uploadIn = Members("Upload",
			SoapEnvelope.Member("type", typeof(string), null), SoapEnvelope.Member("comment", typeof(string), null), SoapEnvelope.Member("name", typeof(string), null),
			SoapEnvelope.Member("email", typeof(string), null), SoapEnvelope.Member("evpVersion", typeof(string), null), SoapEnvelope.Member("gvpFilename", typeof(string), null),
			SoapEnvelope.Member("gvpFileLength", typeof(uint), null), SoapEnvelope.Member("modification", typeof(Modification), null));
		private static XmlSerializer uploadOut = Members("UploadResponse", SoapEnvelope.Member("UploadResult", typeof(string), null));

		public static void Main(string[] args)
		{
			string port = args[0];
			ModReqDataHandler.dataPath = Path.GetFullPath(args[1]);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Upload server listening on http://127.0.0.1:" + port + "/, requests in " + ModReqDataHandler.dataPath);
			Console.Out.Flush();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				MemoryStream body = new MemoryStream();
				try
				{
					Soap(("" + context.Request.Headers["SOAPAction"]).Trim('"'), context.Request.InputStream, body);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					context.Response.StatusCode = 500;
					body.SetLength(0);
					SoapEnvelope.Envelope(body, null, (e.InnerException != null ? e.InnerException : e).Message);
				}
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body.ToArray(), 0, (int) body.Length);
				context.Response.Close();
			}
		}

		private static void Soap(string action, Stream input, Stream output)
		{
			XmlReader parameters = SoapEnvelope.Parameters(input);

			if (action == ServiceNamespace + "CanSendRequest")
			{
				object[] p = (object[]) canSendRequestIn.Deserialize(parameters);
				SoapEnvelope.Envelope(output, canSendRequestOut, ModReqDataHandler.Initialize().CanUpload((string) p[0]));
			}
			else if (action == ServiceNamespace + "Upload")
			{
				object[] p = (object[]) uploadIn.Deserialize(parameters);
				SoapEnvelope.Envelope(output, uploadOut, ModReqDataHandler.Initialize().NewRequest((string) p[0], (string) p[1], (string) p[2],
					(string) p[3], (string) p[4], (string) p[5], (uint) p[6], (Modification) p[7]));
			}
			else
			{
				throw new Exception("Unknown SOAPAction: " + action);
			}
		}

		/// <summary>
		/// A serializer of the members as the elements of a Wrapped body: inside an element of the
		/// given name, all in the service's namespace.
		/// </summary>
		private static XmlSerializer Members(string wrapper, params XmlReflectionMember[] members)
		{
			XmlMembersMapping mapping = new XmlReflectionImporter().ImportMembersMapping(wrapper, ServiceNamespace, members, true);
			return XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0];
		}
	}
}
