// Part of the stand-in servers (stubs/UpdateServer, stubs/UploadServer), compiled into both: the
// SOAP 1.1 envelope around a request's parameters and around an answer.
namespace EditVoicepack.Stubs
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;

	public class SoapEnvelope
	{
		private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// The request read from input, positioned at the first element inside its Body.
		/// </summary>
		public static XmlReader Parameters(Stream input)
		{
			XmlDocument request = new XmlDocument();
			request.Load(input);
			XmlReader parameters = new XmlNodeReader(request.GetElementsByTagName("Body", SoapNamespace)[0]);
			parameters.ReadStartElement("Body", SoapNamespace);
			return parameters;
		}

		/// <summary>
		/// Writes a SOAP envelope whose body is the result written by serializer, or, when
		/// serializer is null, a fault with the text in result.
		/// </summary>
		public static void Envelope(Stream output, XmlSerializer serializer, object result)
		{
			XmlTextWriter writer = new XmlTextWriter(output, new UTF8Encoding(false));
			writer.WriteStartDocument();
			writer.WriteStartElement("soap", "Envelope", SoapNamespace);
			writer.WriteStartElement("soap", "Body", SoapNamespace);
			if (serializer != null)
			{
				serializer.Serialize(writer, new object[] { result });
			}
			else
			{
				writer.WriteStartElement("soap", "Fault", SoapNamespace);
				writer.WriteElementString("faultcode", "soap:Server");
				writer.WriteElementString("faultstring", (string) result);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
		}

		/// <summary>
		/// A parameter or result of a method; elementNamespace, when not null, is its element's namespace.
		/// </summary>
		public static XmlReflectionMember Member(string name, Type type, string elementNamespace)
		{
			XmlReflectionMember member = new XmlReflectionMember();
			member.MemberName = name;
			member.MemberType = type;
			if (elementNamespace != null)
			{
				XmlElementAttribute element = new XmlElementAttribute();
				element.Namespace = elementNamespace;
				member.XmlAttributes.XmlElements.Add(element);
			}
			return member;
		}
	}
}
