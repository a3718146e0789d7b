using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public delegate void DirtyChangedDelegate(bool newValue);

	[XmlType(TypeName="editvoicepack", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	[XmlRoot(Namespace="html://voicepack.example/FlightSimulator/EditVoicepack", IsNullable=false)]
	public class LocalDataStorage
	{
		public void Serialize(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(LocalDataStorage));
			// Serializing to memory and reloading into an XmlDocument means a partly written file
			// cannot be left behind if serialization throws.
			MemoryStream  stream     = new MemoryStream();
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

			namespaces.Add("evp", "html://voicepack.example/FlightSimulator/EditVoicepack"); 
			serializer.Serialize(stream, this, namespaces);
			stream.Seek(0, SeekOrigin.Begin);
			
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			stream.Close();
			
			doc.Save(fileName);
			
			// Dirty is cleared only after Save has returned successfully.
			ClearDirty();
		}

		/// <summary>
		/// Unknown content aborts the load instead of being silently dropped, which would lose data
		/// on the next save.
		/// </summary>
		private static void Serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e) 
		{
			throw new FileLoadException(e.ToString());
		}

		private static void Serializer_UnknownElement(object sender, XmlElementEventArgs e) 
		{
			throw new FileLoadException(e.ToString());
		}
		
		public static LocalDataStorage DeSerialize(string fileName, int numberOfVoices)
		{
			LocalDataStorage result;
			Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			try {
				result = DeSerialize(Path.GetDirectoryName(fileName), stream, numberOfVoices);
			} finally {
				stream.Close();
			}
			return result;
		}

		public static LocalDataStorage DeSerialize(string directory, Stream stream, int numberOfVoices)
		{
			// This must be set before deserializing, because every Voices constructor sizes its
			// array from NumberOfVoices.
			LocalDataStorage.numberOfVoices = numberOfVoices;
			
			// The schema has to sit next to the data file. The backslash separator is
			// Windows-specific.
			string schemaFileName = directory + "\\EditVoicepackData.xsd";
			
			XmlSchemaCollection xsc = new XmlSchemaCollection();
			xsc.Add("html://voicepack.example/FlightSimulator/EditVoicepack", schemaFileName);
			
			XmlTextReader xmlReader        = new XmlTextReader(stream);
			XmlValidatingReader validator  = new XmlValidatingReader(xmlReader);
			// A null resolver stops external entities and DTDs from being fetched.
			validator.XmlResolver          = null;
			validator.Schemas.Add(xsc);
			validator.ValidationEventHandler += new ValidationEventHandler(ValidationCallback);
			validator.ValidationType       = System.Xml.ValidationType.Schema;
			
			XmlSerializer serializer = new XmlSerializer(typeof(LocalDataStorage));
			serializer.UnknownAttribute += new XmlAttributeEventHandler(Serializer_UnknownAttribute);
			serializer.UnknownElement   += new XmlElementEventHandler(Serializer_UnknownElement);
			LocalDataStorage lds = (LocalDataStorage) serializer.Deserialize(validator);
			validator.Close();
			
			// Only top-level groups are normalised. Nested groups keep Default.
			foreach (Group group in lds.GroupsRoot.Items)
			{
				if (group.IncludedState == IncludedStates.Default)
					group.IncludedState = IncludedStates.Included;
			}
			
			return lds;
		}

		/// <summary>
		/// Any validation warning or error ends the load with an exception.
		/// </summary>
		public static void ValidationCallback(object sender, ValidationEventArgs args)
		{
			throw new FileLoadException("Unable to load the file: " + args.Message);
		}

		private Modifications modifications = new Modifications();
		private DeletedModifications deletedModifications = new DeletedModifications();
		private bool               ignoreSetDirty;
		private bool               dirty;

		public LocalDataStorage() {}
		
		/// <summary>
		/// This is static and shared by all instances, so the most recent DeSerialize call sets it
		/// for the whole process.
		/// </summary>
		public static int NumberOfVoices {
			get { return numberOfVoices; }
		}
		
		[XmlArray("modifications"), XmlArrayItem("modification", typeof(Modification))]
		public Modifications Modifications {
			get { return modifications; }
		}
		
		[XmlElement("groups", typeof(GroupsRoot))]
		public GroupsRoot GroupsRoot {
			get { return groupsRoot; }
			set { groupsRoot = value; }
		}
		
		[XmlArray("deletedmodifications"), XmlArrayItem("modification", typeof(DeletedModification))]
		public DeletedModifications DeletedModifications {
			get { return deletedModifications; }
		}
		
		public bool Dirty {
			get { return dirty; }
		}

		[XmlIgnore()]
		public bool IgnoreSetDirty {
			get { return ignoreSetDirty; }
			set { ignoreSetDirty = value; }
		}

		/// <summary>
		/// Also stamps the groups tree with the current UTC time. Nothing happens while
		/// IgnoreSetDirty is set.
		/// </summary>
		public void SetGroupsDirty()
		{
			if (!ignoreSetDirty)
			{
				this.GroupsRoot.Timestamp = DateTime.UtcNow;
				SetDirty();
			}
		}

		public void SetDirty()
		{
			if (!ignoreSetDirty)
			{
				dirty = true;
				if (dirtyChangedDelegate != null) {
					dirtyChangedDelegate(dirty);
				}
			}
		}

		/// <summary>
		/// Clearing ignores IgnoreSetDirty and always notifies subscribers.
		/// </summary>
		public void ClearDirty()
		{
			dirty = false;
			if (dirtyChangedDelegate != null) {
				dirtyChangedDelegate(dirty);
			}
		}
		
		public event DirtyChangedDelegate DirtyChangedEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { dirtyChangedDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dirtyChangedDelegate -= value; }
		}
		
		private static int  numberOfVoices = 10;
		private  DateTime            lastUpdate;
		private  GroupsRoot          groupsRoot;
		private  DirtyChangedDelegate dirtyChangedDelegate;

		[XmlIgnore()]
		public DateTime LastUpdate {
			get { return lastUpdate; }
			set { lastUpdate = value; }
		}
		
		[XmlAttribute("lastupdate")]
		public string LastUpdateText {
			get { return LastUpdate.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":"); }
			// Only the first 19 characters, "yyyy-MM-ddTHH:mm:ss", are parsed. The Z is dropped,
			// so the result is not converted to UTC, and shorter text throws.
			set { LastUpdate = Convert.ToDateTime(value.Substring(0, 19)); }
		}
	}
}
