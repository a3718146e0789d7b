/*
 * Holds review results as a list that is read from and written to an XML file in a given
 * directory, and serves as the input of ModReqDataHandler.UpdateStates, which matches each entry
 * to a pending request by identifier. Deserialize loads the file once per process and caches the
 * result, so later calls return the cached list whatever directory they are given. A missing or
 * unreadable file gives an empty list instead of an error. The Add methods append entries and
 * Contains searches them.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlRoot( Namespace="http://voicepack.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback", ElementName = "updaterequestfeedback" )]
	public class ReviewUpdateRequestFeedbacks
	{
		[XmlElement( Type = typeof( ReviewUpdateRequestFeedback ) )]
		public ArrayList list;

		public ReviewUpdateRequestFeedbacks()
		{
			list = new ArrayList();
		}

		private static ReviewUpdateRequestFeedbacks singleton = null;

		public static string Filename
		{
			get
			{
				return @"\UpdateRequestFeedback.xml";
			}
		}

		public static ReviewUpdateRequestFeedbacks Deserialize( string directory )
		{
			if ( singleton == null )
			{
				try
				{
					XmlSerializer s = new XmlSerializer( typeof( ReviewUpdateRequestFeedbacks ) );
					TextReader r = new StreamReader( directory + "\\" + Filename );
					try
					{
						singleton = ( ReviewUpdateRequestFeedbacks ) s.Deserialize( r );
					}
					finally
					{
						r.Close();
					}
				}
				catch
				{
					singleton = new ReviewUpdateRequestFeedbacks ();
				}
			}
			return singleton;
		}
		
		/// <summary>
		/// Writes this instance, not necessarily the cached one, to the file, replacing what is
		/// there.
		/// </summary>
		public void Serialize( string directory )
		{
			XmlSerializer s = new XmlSerializer( typeof( ReviewUpdateRequestFeedbacks ) );
			TextWriter w = new StreamWriter( directory + "\\" + Filename );
			s.Serialize( w, this );
			w.Close();
		}

		/// <summary>
		/// This relies on the three-argument Add appending at the end, so the GUID text goes onto
		/// the entry just created.
		/// </summary>
		public void Add( States state, string identifier, string guidIdText, string comment )
		{
			Add( state, identifier, comment );
			((ReviewUpdateRequestFeedback) list[list.Count - 1]).guidIdText = guidIdText;
		}

		/// <summary>
		/// Every entry gets the same fixed reviewer name.
		/// </summary>
		public void Add( States state, string identifier, string comment )
		{
			ReviewUpdateRequestFeedback u = new ReviewUpdateRequestFeedback();
			u.state = state;
			u.identifier = identifier;
			u.comment = comment;
			u.reviewer = "Erik Sandvold";
			list.Add( u );
		}

		/// <summary>
		/// Exact, case-sensitive match on identifier, found by a linear scan.
		/// </summary>
		public bool Contains( string identifier )
		{
			foreach ( ReviewUpdateRequestFeedback r in list )
			{
				if ( r.identifier == identifier ) return true;
			}
			return false;
		}
	}

	[XmlType( TypeName="reviewresult", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback" )]
	public class ReviewUpdateRequestFeedback
	{
		public States state;
		public string identifier;
		public string guidIdText;
		public string comment;
		public string reviewer;
	}
}
