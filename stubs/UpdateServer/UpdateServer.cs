// Stand-in for the maker's update web service (Update.asmx), which
// EditVoicepack/src/UpdateService/Reference.cs calls and which is absent here. A small HTTP
// server on 127.0.0.1 that answers the proxy's two SOAP 1.1 calls (document/literal, Bare
// parameters) and serves its news page. Nothing is canned; each answer is worked out from the
// request:
//   CheckVersion(version, lastupdate, webdisplaystring, gvpfilename, gvpfilelength)
//     VoicepackUpdatesAvailable  true when the LastUpdate of its data is later than lastupdate
//     WebDisplay                 its news page, http://127.0.0.1:<port>/news.html, when the news
//                                text differs from webdisplaystring (what the client saw last),
//                                else ""; ForceWebDisplay is true in the same case
//     WebDisplayedString         the news text
//     ProgramUpdatesAvailable    false: no newer program is offered here
//   GetVoicepackUpdates(lastupdate, gvpfilename, gvpfilelength)
//     its data
// gvpfilename and gvpfilelength are not used. The data is UpdateData.xml beside the exe (a
// LocalDataStorage as the program writes it, read with its schema), the news text news.html. The
// SOAP bodies are read and written by XmlSerializer from the same attributes as the proxy's, and
// a response is gzip-encoded when the request accepts gzip, as the proxy asks.
//
// Usage: mono UpdateServer.exe <port>   (with MONO_IOMAP=all; prints one line once it listens,
// then serves until it is stopped)
namespace EditVoicepack.UpdateServer
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Net;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using EditVoicepack.Stubs;

	/// <summary>
	/// The answer of CheckVersion: the proxy's class of that name.
	/// </summary>
	[XmlType(Namespace=UpdateServer.ServiceNamespace)]
	public class CheckVersionResult
	{
		public string WebDisplay;
		public bool ForceWebDisplay;
		public string WebDisplayedString;
		public bool VoicepackUpdatesAvailable;
		public bool ProgramUpdatesAvailable;
	}

	public class UpdateServer
	{
		public const string ServiceNamespace = "http://voicepack-updates.example/FlightSimulator/EditVoicepack/";

		private static LocalDataStorage data;
		private static string news;
		private static string newsUrl;

		// The parameters and results of the two methods, as the proxy's attributes give them.
		private static XmlSerializer checkVersionIn = Members(
			SoapEnvelope.Member("version", typeof(string), null), SoapEnvelope.Member("lastupdate", typeof(DateTime), null),
			SoapEnvelope.Member("webdisplaystring", typeof(string), null), SoapEnvelope.Member("gvpfilename", typeof(string), null),
			SoapEnvelope.Member("gvpfilelength", typeof(uint), null));
		private static XmlSerializer checkVersionOut = Members(SoapEnvelope.Member("CheckVersionResult", typeof(CheckVersionResult), null));
		private static XmlSerializer getVoicepackUpdatesIn = Members(
			SoapEnvelope.Member("lastupdate", typeof(DateTime), null), SoapEnvelope.Member("gvpfilename", typeof(string), null),
			SoapEnvelope.Member("gvpfilelength", typeof(uint), null));
		private static XmlSerializer getVoicepackUpdatesOut = Members(
			SoapEnvelope.Member("GetVoicepackUpdatesResult", typeof(LocalDataStorage), "html://voicepack-updates.example/FlightSimulator/EditVoicepack"));

		public static void Main(string[] args)
		{
			string port = args[0];
			string directory = AppDomain.CurrentDomain.BaseDirectory;
			data = LocalDataStorage.DeSerialize(Path.Combine(directory, "UpdateData.xml"), 10);
			news = File.ReadAllText(Path.Combine(directory, "news.html"));
			newsUrl = "http://127.0.0.1:" + port + "/news.html";

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Update server listening on http://127.0.0.1:" + port + "/");
			Console.Out.Flush();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context.Request, context.Response);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				context.Response.Close();
			}
		}

		private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			MemoryStream body = new MemoryStream();
			if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/news.html")
			{
				response.ContentType = "text/html; charset=utf-8";
				byte[] text = Encoding.UTF8.GetBytes(news);
				body.Write(text, 0, text.Length);
			}
			else if (request.HttpMethod == "POST")
			{
				response.ContentType = "text/xml; charset=utf-8";
				try
				{
					Soap(("" + request.Headers["SOAPAction"]).Trim('"'), request.InputStream, body);
				}
				catch (Exception e)
				{
					response.StatusCode = 500;
					body.SetLength(0);
					SoapEnvelope.Envelope(body, null, e.Message);
				}
			}
			else
			{
				response.StatusCode = 404;
			}

			byte[] bytes = body.ToArray();
			if (("" + request.Headers["Accept-Encoding"]).IndexOf("gzip") >= 0)
			{
				MemoryStream compressed = new MemoryStream();
				GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress);
				gzip.Write(bytes, 0, bytes.Length);
				gzip.Close();
				bytes = compressed.ToArray();
				response.AddHeader("Content-Encoding", "gzip");
			}
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		private static void Soap(string action, Stream input, Stream output)
		{
			XmlReader parameters = SoapEnvelope.Parameters(input);

			if (action == ServiceNamespace + "CheckVersion")
			{
				object[] p = (object[]) checkVersionIn.Deserialize(parameters);
				DateTime lastupdate = (DateTime) p[1];
				string webdisplaystring = (string) p[2];
				CheckVersionResult result = new CheckVersionResult();
				// The data's LastUpdate is UTC (the "Z" of the file); the client sends a local time.
				result.VoicepackUpdatesAvailable = data.LastUpdate > lastupdate.ToUniversalTime();
				result.WebDisplayedString = news;
				result.WebDisplay = (news != webdisplaystring) ? newsUrl : "";
				result.ForceWebDisplay = (news != webdisplaystring);
				result.ProgramUpdatesAvailable = false;
				SoapEnvelope.Envelope(output, checkVersionOut, result);
			}
			else if (action == ServiceNamespace + "GetVoicepackUpdates")
			{
				getVoicepackUpdatesIn.Deserialize(parameters);
				SoapEnvelope.Envelope(output, getVoicepackUpdatesOut, data);
			}
			else
			{
				throw new Exception("Unknown SOAPAction: " + action);
			}
		}

		/// <summary>
		/// A serializer of the members as the elements of a Bare body (no wrapper element), in the
		/// service's namespace.
		/// </summary>
		private static XmlSerializer Members(params XmlReflectionMember[] members)
		{
			XmlMembersMapping mapping = new XmlReflectionImporter().ImportMembersMapping("", ServiceNamespace, members, false);
			return XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0];
		}
	}
}
