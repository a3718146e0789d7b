/*
 * Holds everything the editor saves: modifications, the group tree, deletion records and callsign
 * lists, written to and read from one XML file through XmlSerializer. Loading validates against
 * the schema, switches top-level Default groups to Included and calls ResetGroupAssignment, which
 * links groups to their parents and modifications to their groups; code that rebuilds the tree
 * calls it again. Two flags track changes not yet saved and changes not yet put into the
 * voicepack, and DirtyChangedEvent reports the first; while IgnoreSetDirty is true the Set methods
 * do nothing. The voice count is static and set by DeSerialize, and every Voices created
 * afterwards takes its size from it.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// Receives the value of Dirty on every call to SetDirty or ClearDirty, even when the value did
	/// not change.
	/// </summary>
	public delegate void DirtyChangedDelegate(bool newValue);

	[XmlType(TypeName="editvoicepack", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	[XmlRoot(Namespace="html://voicepack.example/FlightSimulator/EditVoicepack", IsNullable=false)]
	public class LocalDataStorage
	{
		public void Serialize(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(LocalDataStorage));
			// Serializes into memory first and only then writes the file through XmlDocument, so
			// an exception during serialization leaves an existing file untouched.
			MemoryStream  stream     = new MemoryStream();
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();

			// Binds the editor namespace to the evp prefix in the written file.
			namespaces.Add("evp", "html://voicepack.example/FlightSimulator/EditVoicepack"); 
			serializer.Serialize(stream, this, namespaces);
			stream.Seek(0, SeekOrigin.Begin);
			
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			stream.Close();
			
			doc.Save(fileName);
			
			// Reached only after a successful save; if anything above throws, Dirty stays set.
			ClearDirty();
		}

		private static void Serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e) 
		{
			// Any attribute or element the serializer cannot map aborts the load instead of being
			// dropped.
			throw new FileLoadException(e.ToString());
		}

		private static void Serializer_UnknownElement(object sender, XmlElementEventArgs e) 
		{
			throw new FileLoadException(e.ToString());
		}
		
		public static LocalDataStorage DeSerialize(string fileName, int numberOfVoices)
		{
			LocalDataStorage result;
			// Opened read-only and closed in the finally block even when validation or
			// deserialization throws.
			Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			try {
				// The schema is the one beside the program, wherever the file is, such as a backup.
				result = DeSerialize(AppDomain.CurrentDomain.BaseDirectory, stream, numberOfVoices);
			} finally {
				stream.Close();
			}
			return result;
		}

		public static LocalDataStorage DeSerialize(string directory, Stream stream, int numberOfVoices)
		{
			// Set before reading, because every Voices built during deserialization sizes its
			// array from this static value. It then applies to every storage object in the
			// process.
			LocalDataStorage.numberOfVoices = numberOfVoices;
			
			// The schema has to sit in directory. The backslash separator is Windows-specific.
			string schemaFileName = directory + "\\EditVoicepackData.xsd";
			
			XmlSchemaCollection xsc = new XmlSchemaCollection();
			// The schema is loaded and compiled here, so a missing or broken schema file stops the
			// load before any data is read.
			xsc.Add("html://voicepack.example/FlightSimulator/EditVoicepack", schemaFileName);
			
			XmlTextReader xmlReader        = new XmlTextReader(stream);
			// Refusing DTDs stops external entities and DTDs from being fetched. (A null resolver
			// would too, but under Mono it also keeps the schema below from being used.)
			xmlReader.DtdProcessing        = DtdProcessing.Prohibit;
			XmlValidatingReader validator  = new XmlValidatingReader(xmlReader);
			validator.Schemas.Add(xsc);
			// The callback throws for warnings as well as errors, so only a file with no
			// validation events at all loads.
			validator.ValidationEventHandler += new ValidationEventHandler(ValidationCallback);
			validator.ValidationType       = System.Xml.ValidationType.Schema;
			
			XmlSerializer serializer = new XmlSerializer(typeof(LocalDataStorage));
			serializer.UnknownAttribute += new XmlAttributeEventHandler(Serializer_UnknownAttribute);
			serializer.UnknownElement   += new XmlElementEventHandler(Serializer_UnknownElement);
			// The serializer reads through the validating reader, so validation happens while the
			// objects are built.
			LocalDataStorage lds = (LocalDataStorage) serializer.Deserialize(validator);
			validator.Close();
			
			// Only top-level groups are changed: a top-level Default would not be included, so
			// after loading they start included and their Default sub-groups inherit that. Setting
			// IncludedState raises events, but no handlers can be attached to a new object yet.
			foreach (Group group in lds.GroupsRoot.Items)
			{
				if (group.IncludedState == IncludedStates.Default)
					group.IncludedState = IncludedStates.Included;
			}
			lds.ResetGroupAssignment();
			
			return lds;
		}

		public static void ValidationCallback(object sender, ValidationEventArgs args)
		{
			throw new FileLoadException("Unable to load the file: " + args.Message);
		}

		private Modifications modifications = new Modifications();
		private DeletedModifications deletedModifications = new DeletedModifications();
		private DeletedGroupCollection deletedGroups = new DeletedGroupCollection();
		private DiviatingCallsignCollection diviatingCallsigns = new DiviatingCallsignCollection();
		private DeletedDiviatingCallsignCollection deletedDiviatingCallsigns = new DeletedDiviatingCallsignCollection();
		/// <summary>
		/// Private fields, so XmlSerializer writes none of the three flags; a freshly loaded
		/// storage starts with all of them false.
		/// </summary>
		private bool               ignoreSetDirty;
		private bool               dirty;
		private bool               updateVoicepackDirty;

		public LocalDataStorage() {}
		
		public static int NumberOfVoices {
			get { return numberOfVoices; }
		}
		
		/// <summary>
		/// Items are read back through Modifications.Add, which keys by id, so a file with two
		/// modifications sharing an id makes the load throw.
		/// </summary>
		[XmlArray("modifications"), XmlArrayItem("modification", typeof(Modification))]
		public Modifications Modifications {
			get { return modifications; }
		}
		
		/// <summary>
		/// Null after the default constructor. GroupsSerializable, ResetGroupAssignment,
		/// ValidateDeletions and SetGroupsDirty all dereference it.
		/// </summary>
		[XmlElement("groups", typeof(GroupsRoot))]
		public GroupsRoot GroupsRoot {
			get { return groupsRoot; }
			set { groupsRoot = value; }
		}
		
		[XmlArray("deletedmodifications"), XmlArrayItem("modification", typeof(DeletedModification))]
		public DeletedModifications DeletedModifications {
			get { return deletedModifications; }
		}

		[XmlArray("deletedgroups"), XmlArrayItem("group", typeof(DeletedGroup))]
		public DeletedGroupCollection DeletedGroups {
			get { return deletedGroups; }
		}

		[XmlArray("diviatingcallsigns"), XmlArrayItem("callsign", typeof(DiviatingCallsign))]
		public DiviatingCallsignCollection DiviatingCallsigns {
			get { return diviatingCallsigns; }
		}

		[XmlArray("deleteddiviatingcallsigns"), XmlArrayItem("callsign", typeof(DeletedDiviatingCallsign))]
		public DeletedDiviatingCallsignCollection DeletedDiviatingCallsigns {
			get { return deletedDiviatingCallsigns; }
		}

		/// <summary>
		/// The group tree in flat form, parents before their sub-groups. Setting it rebuilds the
		/// tree; a group whose parent is not in the list goes to the top level.
		/// </summary>
		[XmlIgnore()]
		public GroupFlatSerializable[] GroupsSerializable {
			get {
				ArrayList list = new ArrayList();
				// Depth first: each group is followed by its whole subtree, so every parent comes
				// before its children, and top-level entries carry a null parent id.
				AddFlatGroups(GroupsRoot.Items, null, list);
				return (GroupFlatSerializable[]) list.ToArray(typeof(GroupFlatSerializable));
			}
			set {
				// All groups are indexed and emptied before any is attached, so the tree comes
				// only from the parent ids in the array, and a child listed before its parent is
				// still attached to it. Siblings keep their order in the array. With duplicate
				// ids, the later entry wins in the index.
				Hashtable byId = new Hashtable();
				foreach (GroupFlatSerializable flat in value) {
					flat.Group.ClearItems();
					byId[flat.Group.GuidId] = flat.Group;
				}
				GroupsRoot root = new GroupsRoot();
				// Only the old root's timestamp carries over, read from the current GroupsRoot.
				root.Timestamp = GroupsRoot.Timestamp;
				foreach (GroupFlatSerializable flat in value) {
					Group parent = (flat.ParentGuidId == null) ? null : (Group) byId[flat.ParentGuidId];
					if (parent != null)
						parent.Items.Add(flat.Group);
					else
						root.Items.Add(flat.Group);
				}
				GroupsRoot = root;
				// Rebuilds the Parent links and the groups' modification lists for the new tree.
				ResetGroupAssignment();
			}
		}

		private static void AddFlatGroups(Groups groups, Group parent, ArrayList list)
		{
			foreach (Group group in groups) {
				list.Add(new GroupFlatSerializable(group, parent == null ? null : parent.GuidId));
				AddFlatGroups(group.Items, group, list);
			}
		}

		/// <summary>
		/// The modifications that go into the voicepack: those whose own include state, or whose
		/// groups' include states, include them.
		/// </summary>
		[XmlIgnore()]
		public Modification[] IncludedModifications {
			get {
				ArrayList list = new ArrayList();
				foreach (Modification modification in modifications)
					if (modification.IsIncluded)
						list.Add(modification);
				return (Modification[]) list.ToArray(typeof(Modification));
			}
		}

		/// <summary>
		/// Links the groups to their parents, and each modification to the groups its references
		/// name; the groups' modification lists are built anew.
		/// </summary>
		public void ResetGroupAssignment()
		{
			// AssignParents empties every group's modification list first. A reference whose id
			// names no group gets Group set to null. The lookup in the group's list keeps a
			// modification that names the same group twice from being added twice, which would
			// throw because Modifications keys by id.
			Hashtable groupsById = new Hashtable();
			AssignParents(GroupsRoot.Items, null, groupsById);
			foreach (Modification modification in modifications) {
				foreach (GroupReference reference in modification.GroupReferences) {
					reference.Group = (Group) groupsById[reference.GuidId];
					if (reference.Group != null && reference.Group.Modifications[modification.GuidId] == null)
						reference.Group.Modifications.Add(modification);
				}
			}
		}

		private static void AssignParents(Groups groups, Group parent, Hashtable groupsById)
		{
			foreach (Group group in groups) {
				group.Parent = parent;
				group.ClearModifications();
				groupsById[group.GuidId] = group;
				AssignParents(group.Items, group, groupsById);
			}
		}

		/// <summary>
		/// Records as deleted every modification and group found in the older data files (*.xml)
		/// under the given folder that is neither here any more nor recorded as deleted already.
		/// </summary>
		public void ValidateDeletions(string oldDataFilesDir)
		{
			// One set holds modification and group ids alike, in their text form, because that is
			// how they appear in the id attributes. Groups are taken from GroupsSerializable so
			// sub-groups at every depth are counted.
			Hashtable known = new Hashtable();
			foreach (Modification modification in modifications)
				known[modification.GuidIdText] = true;
			foreach (DeletedModification deleted in deletedModifications)
				known[deleted.GuidIdText] = true;
			foreach (GroupFlatSerializable flat in GroupsSerializable)
				known[flat.Group.GuidIdText] = true;
			foreach (DeletedGroup deleted in deletedGroups)
				known[deleted.GuidIdText] = true;

			bool changed = false;
			// Reads every *.xml file at any depth. A file that is not well-formed makes Load throw
			// and ends the method, keeping the records added up to then.
			foreach (string fileName in Directory.GetFiles(oldDataFilesDir, "*.xml", SearchOption.AllDirectories)) {
				XmlDocument document = new XmlDocument();
				// With no resolver, Load does not fetch external DTDs or entities named in the
				// file.
				document.XmlResolver = null;
				document.Load(fileName);
				// Finds modification elements anywhere in the document. Those in a
				// deletedmodifications list carry idref instead of id, so GetAttribute returns ""
				// and they are skipped.
				foreach (XmlElement element in document.GetElementsByTagName("modification", "html://voicepack.example/FlightSimulator/EditVoicepack")) {
					string id = element.GetAttribute("id");
					if (id != "" && !known.ContainsKey(id)) {
						DeletedModification deleted = new DeletedModification();
						// The setter parses the text, so an id that is not the two letters
						// followed by a valid GUID throws here.
						deleted.GuidIdText = id;
						deletedModifications.Add(deleted);
						// Marked known at once, so an id found in several old files is recorded
						// once.
						known[id] = true;
						changed = true;
					}
				}
				foreach (XmlElement element in document.GetElementsByTagName("group", "html://voicepack.example/FlightSimulator/EditVoicepack")) {
					string id = element.GetAttribute("id");
					if (id != "" && !known.ContainsKey(id)) {
						DeletedGroup deleted = new DeletedGroup();
						deleted.GuidIdText = id;
						deletedGroups.Add(deleted);
						known[id] = true;
						changed = true;
					}
				}
			}
			// New deletion records have to be saved and also need Update Voicepack.
			if (changed)
				SetDirty(true);
		}
		
		public bool Dirty {
			get { return dirty; }
		}

		/// <summary>
		/// True when the data has changes that "Update Voicepack" has not yet written into the
		/// voicepack.
		/// </summary>
		[XmlIgnore()]
		public bool UpdateVoicepackDirty {
			get { return updateVoicepackDirty; }
		}

		/// <summary>
		/// Raises no event, unlike ClearDirty.
		/// </summary>
		public void ClearUpdateVoicepackDirty()
		{
			updateVoicepackDirty = false;
		}

		[XmlIgnore()]
		public bool IgnoreSetDirty {
			get { return ignoreSetDirty; }
			set { ignoreSetDirty = value; }
		}

		public void SetGroupsDirty()
		{
			if (!ignoreSetDirty)
			{
				// The root is stamped only while dirtiness is not suppressed. UpdateVoicepackDirty
				// is left unchanged.
				this.GroupsRoot.Timestamp = DateTime.UtcNow;
				SetDirty();
			}
		}

		/// <summary>
		/// With setUpdateVoicepackDirty, the change also needs "Update Voicepack" to reach the
		/// voicepack (include states, contents); without it, only the data file changes (names,
		/// comments).
		/// </summary>
		public void SetDirty(bool setUpdateVoicepackDirty)
		{
			if (!ignoreSetDirty)
			{
				if (setUpdateVoicepackDirty)
					updateVoicepackDirty = true;
				SetDirty();
			}
		}

		/// <summary>
		/// Raises the event on every call, even when Dirty was already true.
		/// </summary>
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
		/// Not guarded by IgnoreSetDirty, so a save always clears the flag; UpdateVoicepackDirty
		/// keeps its value.
		/// </summary>
		public void ClearDirty()
		{
			dirty = false;
			if (dirtyChangedDelegate != null) {
				dirtyChangedDelegate(dirty);
			}
		}
		
		/// <summary>
		/// Synchronized accessors lock on this instance, so handlers added and removed from several
		/// threads do not lose one another's changes.
		/// </summary>
		public event DirtyChangedDelegate DirtyChangedEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { dirtyChangedDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { dirtyChangedDelegate -= value; }
		}
		
		/// <summary>
		/// Ten until DeSerialize sets it, so a Voices built before any load gets ten slots.
		/// </summary>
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
			// Only the first 19 characters ("yyyy-MM-ddTHH:mm:ss") are parsed, which drops the
			// trailing Z. The time is therefore kept as written and not converted to UTC, unlike
			// the other timestamp setters; a shorter string throws.
			set { LastUpdate = Convert.ToDateTime(value.Substring(0, 19)); }
		}
	}
}
