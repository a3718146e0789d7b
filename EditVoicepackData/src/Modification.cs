/*
 * Models one voicepack modification: an identifier made of a type word and a name, the phrases and
 * sound segments of each voice, the groups it belongs to, and its include and validation state,
 * all mapped to XML for the data file. Whether it is included depends on its own setting and on
 * the groups resolved in its GroupReferences, so it relies on
 * LocalDataStorage.ResetGroupAssignment having linked them. Validation results come in through
 * ValidationViolations and are passed on to the referenced groups. WriteToV10Format and
 * ReadFromV10Format convert to and from a separate single-modification XML layout; reading also
 * assigns a group by identifier prefix and adds the result to the storage.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="modification", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Modification
	{
		private GuidId             guidId            = GuidId.NewGuid();
		private IncludedStates     includedState     = IncludedStates.Default;
		private DateTime           timestamp         = DateTime.UtcNow;
		private string             author            = "";
		private string             comment           = "";
		/// <summary>
		/// Null until set. IdentifierType and IdentifierName need a type word, a space and a name
		/// here.
		/// </summary>
		private string             identifier        = null;
		private bool               useVariation;
		private int                variation;
		private GroupReferences    groupReferences   = new GroupReferences();
		private Voices             voices            = new Voices();
		private Request            request           = null;
		private string[]           ignoredValidations = new string[0];
		private Validator[]        validationViolations = new Validator[0];

		public event IncludeStateChangedDelegate    IncludeStateChanged;
		public event ValidationStateChangedDelegate ValidationStateChanged;

		#region Constructors
		public Modification() {}
		#endregion

		#region Properties
		
		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}

		[XmlAttribute("id")]
		public string GuidIdText {
			get { return guidId.ToString();  }
			set { guidId = new GuidId(new Guid(value.Substring(2))); }
		}
		
		[XmlAttribute("included")]
		public IncludedStates IncludedState {
			get { return includedState;      }
			set {
				includedState = value;
				// Only this modification's listeners are told; its groups are not.
				OnIncludeStateChanged();
			}
		}

		/// <summary>
		/// Included puts the modification into the voicepack whatever its groups say, Excluded keeps
		/// it out, and Default follows its groups: it is included when one of them is.
		/// </summary>
		[XmlIgnore()]
		public bool IsIncluded {
			get {
				if (includedState != IncludedStates.Default)
					return includedState == IncludedStates.Included;
				// A reference not yet resolved has a null Group and is passed over, so before
				// ResetGroupAssignment a Default modification counts as excluded.
				foreach (GroupReference reference in groupReferences)
					if (reference.Group != null && reference.Group.IsIncluded)
						return true;
				return false;
			}
		}
		
		[XmlIgnore()]
		public DateTime Timestamp {
			get { return timestamp; }
			set { timestamp = value; }
		}
		
		[XmlAttribute("timestamp")]
		public string TimestampText {
			get { return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":"); }
			set { Timestamp = Convert.ToDateTime(value).ToUniversalTime(); }
		}
		
		[XmlAttribute("identifier")]
		public string Identifier {
			get { return identifier; }
			set { identifier = value; }
		}
		
		[XmlIgnore()]
		public string IdentifierType {
			// "AC_MODEL X" gives "AC_MODEL". With no space, IndexOf returns -1 and Substring
			// throws.
			get { return Identifier.Substring(0, Identifier.IndexOf(' ')); }
		}

		[XmlIgnore()]
		public string IdentifierName {
			// Everything after the first space, spaces included: "ATC_NAME A B" gives "A B". With
			// no space, IndexOf gives -1 and the whole identifier comes back.
			get { return Identifier.Substring(Identifier.IndexOf(' ') + 1); }
			// Keeps the type word and replaces the rest; the current identifier must already
			// contain a space.
			set { Identifier = IdentifierType + " " + value; }
		}
		
		[XmlAttribute("use_variation")]
		public bool UseVariation {
			get { return useVariation; }
			set { useVariation = value; }
		}
	
		[XmlAttribute("variation")]
		public int Variation {
			get { return variation;  }
			set {
				// The check also runs when a file is read, so a stored value out of range aborts
				// the load.
				if (value < 0 || value > 15) {
					throw new ArgumentOutOfRangeException("value", "The variation must be between 0 and 15 (both inclusive)");
				}
				variation = value;
				}
		}
		
		[XmlElement("author")]
		public string Author {
			get { return author; }
			set { author = value; }
		}
		
		[XmlElement("comment")]
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}

		[XmlArray("groupreferences"), XmlArrayItem("groupreference", typeof(GroupReference))]
		public GroupReferences GroupReferences {
			get { return groupReferences;      }
			// References in an assigned list keep whatever Group they hold; cloned ones stay
			// unresolved until ResetGroupAssignment.
			set { groupReferences = value; }
		}
		
		[XmlArray("voices"), XmlArrayItem("voice", typeof(Voice))]
		public Voices Voices {
			get { return voices;      }
			set { voices = value; }
		}

		/// <summary>
		/// The upload request this modification came from; only the review of uploads sets it.
		/// </summary>
		[XmlElement("request")]
		public Request Request {
			get { return request; }
			set { request = value; }
		}

		/// <summary>
		/// The codes of the validation errors that the user chose to ignore.
		/// </summary>
		[XmlArray("ignoredvalidations"), XmlArrayItem("code", typeof(string))]
		public string[] IgnoredValidations {
			get { return ignoredValidations; }
			set { ignoredValidations = value; }
		}

		/// <summary>
		/// Set by Validator.Validate; empty when nothing fails.
		/// </summary>
		[XmlIgnore()]
		public Validator[] ValidationViolations {
			get { return validationViolations; }
			set {
				// First this modification's listeners, then each resolved group, which passes the
				// change on to its ancestors.
				validationViolations = value;
				if (ValidationStateChanged != null)
					ValidationStateChanged(this);
				foreach (GroupReference reference in groupReferences)
					if (reference.Group != null)
						reference.Group.OnValidationStateChanged();
			}
		}

		/// <summary>
		/// The violations that are not ignored. One that cannot be overridden is never ignored.
		/// </summary>
		[XmlIgnore()]
		public Validator[] ActiveValidationViolations {
			get {
				ArrayList active = new ArrayList();
				foreach (Validator validator in validationViolations)
					if (!validator.CanOverride || Array.IndexOf(ignoredValidations, validator.Code) < 0)
						active.Add(validator);
				return (Validator[]) active.ToArray(typeof(Validator));
			}
		}

		[XmlIgnore()]
		public bool ValidationError {
			// Builds the filtered array again on every read, and Group.ValidationError reads it
			// for each of its modifications.
			get { return ActiveValidationViolations.Length > 0; }
		}
		
		#endregion
		
		#region Methods

		internal void OnIncludeStateChanged()
		{
			if (IncludeStateChanged != null)
				IncludeStateChanged(this);
		}
		
		/// <summary>
		/// The id is copied too, so the clone is the same key as the original in Modifications.
		/// IncludedState, Timestamp, Request and the ignored and current validations are not copied
		/// and keep their defaults. Group references are cloned without their resolved groups.
		/// </summary>
		public Modification Clone()
		{
			Modification clone = new Modification();
			clone.Author         = Author;
			clone.Comment        = Comment;
			clone.Identifier     = Identifier;
			clone.UseVariation   = UseVariation;
			clone.Variation      = Variation;
			clone.GuidIdText     = GuidIdText;
			clone.Voices         = Voices.Clone();
			clone.GroupReferences= GroupReferences.Clone();
			return clone;
		}
		
		/// <summary>
		/// Copies the same content fields as Clone but keeps this object's id, include state,
		/// timestamp and validation data. The new references are unresolved, and the groups'
		/// modification lists are not changed here, so ResetGroupAssignment has to run afterwards.
		/// </summary>
		public void CopyFrom(Modification source)
		{
			Author          = source.Author;
			Comment         = source.Comment;
			Identifier      = source.Identifier;
			UseVariation    = source.UseVariation;
			Variation       = source.Variation;
			Voices          = source.Voices.Clone();
			GroupReferences = source.GroupReferences.Clone();
		}
		
		/// <summary>
		/// Writes one custom_modification inside custom_voicepack_modifications: identifier,
		/// use_variation and variation as attributes, author and comment as child elements, and
		/// every voice slot, empty ones included, with its segments. Wave markers, group references
		/// and the id are not written.
		/// </summary>
		public void WriteToV10Format(string path)
		{
			XmlDocument xmlDoc = new XmlDocument();
			
			XmlElement modificationsNode = (XmlElement) xmlDoc.AppendChild(xmlDoc.CreateElement("custom_voicepack_modifications"));
			XmlElement modificationNode = xmlDoc.CreateElement("custom_modification");
			
			CreateXmlAttribute(xmlDoc, modificationNode, "identifier"   ,Identifier);
			// bool.ToString writes True or False, which Convert.ToBoolean accepts when the file is
			// read back.
			CreateXmlAttribute(xmlDoc, modificationNode, "use_variation",UseVariation);
			CreateXmlAttribute(xmlDoc, modificationNode, "variation"    ,Variation);

			AppendSimpleXmlElement(xmlDoc, modificationNode, "author"   ,Author);
			AppendSimpleXmlElement(xmlDoc, modificationNode, "comment"  ,Comment);
			
			XmlElement voices = (XmlElement) modificationNode.AppendChild(xmlDoc.CreateElement("voices"));
			foreach (Voice voice in this.Voices)
			{
				XmlElement voiceNode = (XmlElement) voices.AppendChild(xmlDoc.CreateElement("voice"));
				
				CreateXmlAttribute(xmlDoc, voiceNode, "name"   ,voice.Name);
				CreateXmlAttribute(xmlDoc, voiceNode, "phrase" ,voice.Phrase);
				
				// The sound_segments element is left out for a voice with no segments;
				// ReadFromV10Format accepts its absence.
				if (voice.SoundSegments.Count > 0)
				{
					XmlElement soundSegments = (XmlElement) voiceNode.AppendChild(xmlDoc.CreateElement("sound_segments"));
					
					foreach (SoundSegment sound in voice.SoundSegments)
					{
						XmlElement soundSegmentNode = (XmlElement) soundSegments.AppendChild(xmlDoc.CreateElement("sound_segment"));
						
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "identifier"   , sound.Identifier);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "start_sample" , sound.StartSample);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "end_sample"   , sound.EndSample);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "variation"    , sound.Variation);
					}
				}
			}
			
			modificationsNode.AppendChild(modificationNode);
			
			xmlDoc.Save(path);
		}
		
		private void CreateXmlAttribute(XmlDocument xmlDoc, XmlElement xmlElement, string attribute , object val)
		{
			// Names are lower-cased and values go through ToString, so a null value, such as an
			// unset Identifier, throws.
			xmlElement.Attributes.Append(xmlDoc.CreateAttribute(attribute.ToLower())).Value = val.ToString();
		}

		private void AppendSimpleXmlElement(XmlDocument xmlDoc, XmlElement xmlElement, string elementName , object val)
		{
			xmlElement.AppendChild(xmlDoc.CreateElement(elementName.ToLower())).InnerText = val.ToString();
		}
		
		/// <summary>
		/// Expects a new modification, since it adds voices to the existing slots and adds this
		/// object to the storage under its own id.
		/// </summary>
		public void ReadFromV10Format(XmlNode xmlNode, LocalDataStorage lds, GvpHandler gvpHandler)
		{
			// Every voice of the voicepack starts out empty; the voices in the file replace them.
			foreach (string voiceName in gvpHandler.VoiceCollection)
			{
				Voice emptyVoice = new Voice();
				emptyVoice.Name = voiceName;
				this.Voices.Add(emptyVoice);
			}
			// A missing identifier attribute gives null, and ToUpper then throws before anything
			// is added to the storage.
			this.Identifier = GetXmlAttribute(xmlNode, "identifier").ToUpper();
			// A missing use_variation gives null, which Convert.ToBoolean turns into false; a
			// missing variation falls back to "0".
			this.UseVariation = Convert.ToBoolean(GetXmlAttribute(xmlNode,"use_variation"));
			this.Variation = Convert.ToInt32(GetXmlAttribute(xmlNode,"variation", "0"));
			// GetNamedChildNode returns null for a missing element, so a node without author or
			// comment throws here.
			this.Author = GetNamedChildNode(xmlNode, "author").InnerText;
			this.Comment = GetNamedChildNode(xmlNode, "comment").InnerText;
			foreach (XmlNode voiceNode in GetNamedChildNode(xmlNode, "voices").ChildNodes)
			{
				Voice voice = new Voice();
				voice.Name = GetXmlAttribute(voiceNode,"name");
				voice.Phrase = GetXmlAttribute(voiceNode,"phrase");

				XmlNode soundSegmentSetNode = GetNamedChildNode(voiceNode, "sound_segments");
				if (soundSegmentSetNode != null)
				{
					foreach (XmlNode soundSegmentNode in soundSegmentSetNode.ChildNodes)
					{
						SoundSegment segment = new SoundSegment();
						
						segment.Identifier = GetXmlAttribute(soundSegmentNode,"identifier");
						// Convert turns a missing attribute's null into 0, so absent variation,
						// start_sample or end_sample values read as 0.
						segment.Variation = Convert.ToInt32(GetXmlAttribute(soundSegmentNode, "variation"));
						segment.StartSample = Convert.ToUInt32(GetXmlAttribute(soundSegmentNode, "start_sample"));
						segment.EndSample = Convert.ToUInt32(GetXmlAttribute(soundSegmentNode, "end_sample"));
						
						voice.SoundSegments.Add(segment);
					}
				}
				
				// The voice lands in the slot given by the number in its name (see Voices.Add); a
				// number beyond the slot count leaves it unstored.
				this.Voices.Add(voice);
			}
			
			// The type words AC_TYPE and AC_NAME become AC_MODEL and ATC_NAME, keeping the name
			// part, before the group lookup uses the type word.
			if (this.IdentifierType == "AC_TYPE") 
				this.Identifier = "AC_MODEL " + IdentifierName;
			else if (this.IdentifierType == "AC_NAME") 
				this.Identifier = "ATC_NAME " + IdentifierName;
			
			// A matching group is required. Without one the method throws and the modification,
			// though already filled, is not added to the storage.
			Group group = lds.GroupsRoot.LocateMatchingCustomGroup(this.Identifier);
			if (group != null) 
				this.GroupReferences.Add(new GroupReference(group));
			else
				throw new Exception("Unkown voicepack modification identifier: " + this.Identifier);

			// The id is the fresh one from construction, because the file carries none, so
			// importing the same file twice adds two separate modifications.
			lds.Modifications.Add(this);
		}
		
		private static string GetXmlAttribute(XmlNode node, string attribute) {
			return GetXmlAttribute(node, attribute, null);
		}
		
		/// <summary>
		/// The default is returned only for an absent attribute; one that is present but empty
		/// returns "".
		/// </summary>
		private static string GetXmlAttribute(XmlNode node, string attribute, string defaultValue) {
			XmlNode val = node.Attributes.GetNamedItem(attribute);
			if (val == null) {
				return defaultValue;
			}
			else {
				return val.Value;
			}
		}
		
		private static XmlNode GetNamedChildNode(XmlNode node, string name) {
			foreach (XmlNode n in node.ChildNodes) {
				// Compares the qualified Name, so a prefixed element such as x:author does not
				// match.
				if (n.Name == name) {
					return n;
				}
			}
			return null;
		}
		
		#endregion
	}
}
