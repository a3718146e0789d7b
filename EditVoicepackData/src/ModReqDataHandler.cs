/*
 * Keeps the list of modification requests uploaded to the server as one shared in-memory instance.
 * Initialize loads it from the XML file at dataPath, and Serialize writes it back. NewRequest and
 * UpdateStates change the list and then save it, while CanUpload, GetDataView and GetPending only
 * read it. Every public operation takes the same lock on the handler type; Serialize takes it
 * again from inside NewRequest and UpdateStates, which already hold it, and that nested lock
 * re-enters rather than blocking. GetDataView caches one table per state, and each save drops
 * those caches.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Web.Mail;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// Class containing static method for serealizing
	/// the data handled by this class.
	/// </summary>
	[XmlType( TypeName="modificationrequests", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack" )]
	[XmlRoot(Namespace="html://voicepack.example/FlightSimulator/EditVoicepack", IsNullable=false)]
	public class ModReqDataHandler
	{
		/// <summary>
		/// The number of pending requests with other identifiers at which CanUpload refuses an
		/// upload.
		/// </summary>
		const int maxPending = 50; // Arbitrary number
		/// <summary>
		/// The store's file; the server may set another before the first Initialize.
		/// </summary>
		public static string dataPath = "C:\\Inetpub\\WriteableDataForWWW\\FlightSimulator\\EditVoicepack\\ModReqData.xml";
		/// <summary>
		/// The single shared instance; it stays null until the first successful Initialize, and
		/// every later call returns the same object.
		/// </summary>
		static ModReqDataHandler modReqDataHandler = null;
		/// <summary>
		/// Per-state cache of the views built by GetDataView, keyed by the States value; Serialize
		/// clears it so that no view outlives the data it was built from.
		/// </summary>
		ListDictionary dataViews = new ListDictionary();
		Requests requests = new Requests();

		/// <summary>
		/// Returns the shared handler, creating it on first use. When the file exists, the whole
		/// handler is read back from it and XmlSerializer fills its Requests list; otherwise an
		/// empty handler is used. Initialize reads dataPath only when it creates the instance,
		/// while Serialize reads it on every save, so changing it later moves where saves go but
		/// reloads nothing.
		/// </summary>
		public static ModReqDataHandler Initialize()
		{
			lock (typeof(ModReqDataHandler))
			{
				if (modReqDataHandler == null)
				{
					FileInfo dataFI = new FileInfo( dataPath );
					if ( dataFI.Exists )
					{
						// A read error propagates out of the lock and leaves the field null, so
						// the next call tries the file again.
						XmlSerializer serializer = new XmlSerializer( typeof( ModReqDataHandler ) );
						Stream stream = dataFI.OpenRead();
						try
						{
							modReqDataHandler = (ModReqDataHandler) serializer.Deserialize( stream );
						}
						finally
						{
							stream.Close();
						}
					}
					else
					{
						modReqDataHandler = new ModReqDataHandler();
					}
				}
				return modReqDataHandler;
			}
		}

		/// <summary>
		/// Writes the whole handler to dataPath. The current file is first renamed to dataPath plus
		/// .old, replacing any earlier backup, so each save keeps exactly one previous version
		/// beside the new one.
		/// </summary>
		internal void Serialize()
		{
			lock (typeof(ModReqDataHandler))
			{
				XmlSerializer serializer = new XmlSerializer( typeof( ModReqDataHandler ) );
				// Save as file+.old
				FileInfo oldFI = new FileInfo( dataPath + ".old" );
				if ( oldFI.Exists) oldFI.Delete();
				FileInfo nowFI = new FileInfo( dataPath );
				if ( nowFI.Exists) nowFI.MoveTo( oldFI.FullName );
				// Serealize into memory stream
				MemoryStream memoryStream = new MemoryStream();
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				namespaces.Add( "evp", "html://voicepack.example/FlightSimulator/EditVoicepack" );
				// Binding the evp prefix to the handler's namespace makes the written elements use
				// that prefix instead of one the serializer would generate.
				serializer.Serialize( memoryStream, this, namespaces );
				// Insert space into the stream
				memoryStream.Seek( 0, SeekOrigin.Begin );
				XmlDocument document = new XmlDocument();
				document.Load( memoryStream );
				memoryStream.Close();
				document.Save( dataPath );
				dataViews.Clear(); // invalidate all grid views into this database
			}
		}

		/// <summary>
		/// Adds a request built from the upload and saves at once, so the file holds every accepted
		/// upload. The modification receives a new GuidId before the request is built. The type is
		/// matched against the Types names ignoring case; an unknown name makes the Request
		/// constructor throw, so nothing is added or saved. The pending limit is checked only by
		/// CanUpload, not here.
		/// </summary>
		public string NewRequest( string type, string comment, string name, string email, string evpVersion, string gvpFilename, UInt32 gvpFileLength, Modification modification )
		{
			lock (typeof(ModReqDataHandler))
			{
				modification.GuidId = GuidId.NewGuid();
				Requests.Add( new Request( type, comment, name, email, evpVersion, gvpFilename, gvpFileLength, modification ) );
				Serialize();
			}
			return "The upload is complete.";
		}

		/// <summary>
		/// Returns an empty string when the upload may go ahead, otherwise the reason it may not.
		/// Only pending requests count: a pending one with the same identifier refuses at once, and
		/// each pending one with a different identifier counts toward maxPending. The scan stops at
		/// the first condition it meets; for example, with 50 pending requests for other
		/// identifiers ahead of a matching one, the limit message is returned.
		/// </summary>
		public string CanUpload( string identifier )
		{
			string feedbackMessage = "";
			int numOfOpen = 0;
			lock (typeof(ModReqDataHandler))
			{
				foreach (Request r in Requests)
				{
					if (r.State == States.Pending)
					{
						if (identifier == r.Modification.Identifier)
						{
							feedbackMessage = "The server already contains a request for adding or changing a modification with the same Identifier. " +
								"Please wait until it has been processed before requesting further modifications.";
							break;
						}
						else
						{
							numOfOpen++;
							if (numOfOpen >= maxPending)
							{
								feedbackMessage = "The server contains too many pending modification requests. " +
									"Please wait until they have been processed before uploading your request.";
								break;
							}
						}
					}
				}
			}
			return feedbackMessage;
		}

		/// <summary>
		/// XmlElement on a collection writes each Request as its own requests element directly
		/// under the root, with no wrapping element; because the property has only a getter,
		/// XmlSerializer fills the existing list through Requests.Add when reading.
		/// </summary>
		[XmlElement( "requests", typeof( Request ) )]
		public Requests Requests
		{
			get { return requests; }
		}

		/// <summary>
		/// Builds a table of the requests in the given state for display in a grid, or returns the
		/// cached one. The ID column is the request's 1-based position in the full list, not in the
		/// view, so pending requests at positions 0 and 2 show IDs 1 and 3. Every caller gets the
		/// same DataView object until the next Serialize clears the cache.
		/// </summary>
		public DataView GetDataView( States state )
		{
			lock (typeof(ModReqDataHandler))
			{
				DataView dataView = (DataView) dataViews[ state ];
				if ( dataView == null )
				{
					DataTable dataTable = new DataTable( "RequestsOverview" );
					dataTable.Columns.Add( new DataColumn( "ID", typeof(Int32) ) );
					dataTable.Columns.Add( new DataColumn( "Request", typeof(String) ) );
					dataTable.Columns.Add( new DataColumn( "Type", typeof(String) ) );
					dataTable.Columns.Add( new DataColumn( "Identifier", typeof(String) ) );
					dataTable.Columns.Add( new DataColumn( "Uploaded (UTC)", typeof(String) ) );
					dataTable.Columns.Add( new DataColumn( "By", typeof(String) ) );
					for ( int i=0; i<Requests.Count; i++ )
					{
						Request request = Requests[i];
						if ( request.State == state )
						{
							string modificationType = "Unknown";
							// Identifier types without a case here are shown as Unknown.
							switch(request.Modification.IdentifierType)
							{
								case "AIRLINE": modificationType = "Callsign"; break;
								case "AGENT_NAME": modificationType = "Airport Agent"; break;
								case "AIRPORT": modificationType = "Airport (ICAO)"; break;
								case "ATC_NAME": modificationType = "Aircraft (Manufacturer)"; break;
								case "AC_MODEL": modificationType = "Aircraft (Model)"; break;
							}
							DataRow row = dataTable.NewRow();
							row[0] = i+1;
							row[1] = request.Type.ToString();
							row[2] = modificationType;
							row[3] = request.Modification.IdentifierName;
							// Only the date part of the UTC upload time is shown.
							row[4] = request.UploadTime.ToString( "yyyy-MM-dd" );
							row[5] = request.Name;
							dataTable.Rows.Add( row );
						}
					}
					dataView = new DataView( dataTable );
					dataViews.Add( state, dataView );
				}
				return dataView;
			}
		}

		/// <summary>
		/// Returns a separate handler, not the shared instance, whose list holds the same Request
		/// objects as the pending ones here, in their original order. Changes made to those objects
		/// are therefore seen in the shared list too.
		/// </summary>
		public ModReqDataHandler GetPending()
		{
			ModReqDataHandler h = new ModReqDataHandler();
			lock (typeof(ModReqDataHandler))
			{
				foreach (Request r in Requests)
				{
					if (r.State == States.Pending)
					{
						h.Requests.Add(r);
					}
				}
			}
			return h;
		}

		/// <summary>
		/// Applies review results. For each feedback, the first request that is still pending with
		/// the same identifier takes the feedback's state, reviewer and comment, is stamped with
		/// the current UTC time, and gets a mail started for it. A request that has left the
		/// pending state is not matched again. The file is saved once at the end, even when nothing
		/// matched.
		/// </summary>
		public void UpdateStates( ReviewUpdateRequestFeedbacks feedbacks )
		{
			lock (typeof(ModReqDataHandler))
			{
				foreach ( ReviewUpdateRequestFeedback feedback in feedbacks.list)
				{
					foreach (Request r in Requests)
					{
						if (r.State==States.Pending && r.Modification.Identifier == feedback.identifier)
						{
							// Update values and send mail
							r.State = feedback.state;
							r.ReviewerName = feedback.reviewer;
							r.StateChangeComment = feedback.comment;
							r.StateChangeTime = DateTime.UtcNow;
							// Send an email (if no longer pending and the user has submitted an email)
							SendMail.Send( r );
							break;
						}
					}
				}
				Serialize();
			}
		} 
	}

	/// <summary>
	/// A class containing a single request.
	/// </summary>
	[XmlType("request")]
	public class Request
	{
		[XmlAttribute("type")]
		public Types Type;
		[XmlAttribute("state")]
		public States State = States.Pending;
		[XmlElement("name")]
		public string Name = "";
		[XmlElement("email")]
		public string Email = "";
		[XmlElement("evpversion")]
		public string EvpVersion = "";
		[XmlElement("gvpfilename")]
		public string GvpFilename = "";
		[XmlElement("gvpfilelength")]
		public UInt32 GvpFileLength = 0;
		[XmlElement("comment")]
		public string Comment = "";
		[XmlElement("reviewcomment")]
		public string ReviewComment = "";
		[XmlIgnore] // Handled by XmlElement("uploadtime")
		public DateTime UploadTime = DateTime.UtcNow;
		/// <summary>
		/// Backing field of StateChangeTime; it stays MinValue until UpdateStates sets it.
		/// </summary>
		DateTime stateChangeTime = DateTime.MinValue;
		[XmlElement("statechangecomment")]
		public string StateChangeComment = "";
		[XmlElement("reviewername")]
		public string ReviewerName = "";

		[XmlElement("modification")]
		public Modification Modification = null;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor, and sets the fields and text
		/// properties from the file afterwards.
		/// </summary>
		public Request()
		{
		}
		
		internal Request( string type, string comment, string name, string email, string evpVersion, string gvpFilename, UInt32 gvpFileLength, Modification modification )
		{
			this.Type = (Types)Enum.Parse( typeof(Types), type, true );
			this.Comment = comment;
			this.Name = name;
			this.Email = email;
			this.EvpVersion = evpVersion;
			this.GvpFilename = gvpFilename;
			this.GvpFileLength = gvpFileLength;
			this.Modification = modification;
		}

		/// <summary>
		/// Serialization / deserialization on string format of Date.
		/// </summary>
		[XmlElement("uploadtime")]
		public string UploadTimeText
		{
			// The stored value is written with a literal Z; it is UTC because every path that sets
			// UploadTime stores UTC.
			get { return UploadTime.ToString( "yyyy-MM-ddTHH:mm:ssZ" ); }
			// Convert.ToDateTime turns the Z-suffixed text into local time, and ToUniversalTime
			// brings it back to UTC, so a value written by the getter reads back to the same
			// second.
			set { UploadTime = Convert.ToDateTime( value ).ToUniversalTime(); }
		}

		[XmlIgnore]
		public DateTime StateChangeTime
		{
			get { return stateChangeTime; }
			set { stateChangeTime = value; }
		}

		/// <summary>
		/// Serialization / deserialization on string format of Date.
		/// </summary>
		[XmlElement("statechangetime")]
		public string StateChangeTimeText
		{
			get { return StateChangeTime.ToString( "yyyy-MM-ddTHH:mm:ssZ" ); }
			// Read as UTC straight away: through local time, the minimum value falls below the
			// range where the time zone is behind UTC.
			set { stateChangeTime = DateTime.Parse( value, null, System.Globalization.DateTimeStyles.AdjustToUniversal ); }
		}
	}// ... of 'class Request'

	/// <summary>
	/// A class for containing a list of 'Requests'
	/// </summary>
	public class Requests : IEnumerable
	{
		/// <summary>
		/// Add(Request) and the indexer keep this list to Request objects.
		/// </summary>
		private ArrayList list = new ArrayList();

		public Requests()
		{

		}

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return list.GetEnumerator ();
		}

		#endregion

		/// <summary>
		/// XmlSerializer calls an Add(object) on an IEnumerable collection type while reading;
		/// anything other than a Request is refused with an exception.
		/// </summary>
		public void Add(object o)
		{
			if (!(o is Request)) 
				throw new Exception("Someone trying to stuff something strange into this list");
			Add((Request)o);
		}

		public void Add(Request request)
		{
			list.Add (request);
		}

		public int Count {
			get{return list.Count;}
		}

		/// <summary>
		/// indexer, returns a specific request
		/// </summary>
		public Request this[int index] 
		{ 
			// An index outside 0 to Count-1 throws, as it does in ArrayList.
			get { return (Request)list[index];} 
		} // indexer
	}
};
