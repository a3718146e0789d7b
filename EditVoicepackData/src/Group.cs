/*
 * Models a named node in a tree of groups, written as nested group elements, with an include state
 * whose Default value is inherited from the parent. Parent and the Modifications list are not
 * serialized; LocalDataStorage.ResetGroupAssignment fills them after loading or restructuring, and
 * IsIncluded, ValidationError and the notifications work from whatever those links hold. Include
 * changes travel down to sub-groups and their modifications, while validation changes travel up
 * through Parent.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// The XmlEnum names are the words stored in the included attribute.
	/// </summary>
	public enum IncludedStates {
		[XmlEnum(Name="include")] Included,
		[XmlEnum(Name="exclude")] Excluded,
		[XmlEnum(Name="default")] Default
	}

	[XmlType(TypeName="group", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Group
	{
		private string             name;
		/// <summary>
		/// Each new group gets a fresh id; GuidIdText replaces it when an id attribute is read.
		/// </summary>
		private GuidId             guidId            = GuidId.NewGuid();
		private string             comment           = "";
		private string             identifierPrefix  = null;
		private Groups             groups            = new Groups();
		private IncludedStates     includedState     = IncludedStates.Default;
		private DateTime           timestamp         = DateTime.UtcNow;
		private Modifications      modifications     = new Modifications();
		private Group              parent            = null;

		public event IncludeStateChangedDelegate    IncludeStateChanged;
		public event ValidationStateChangedDelegate ValidationStateChanged;

		public Group() {}
		
		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}
		
		[XmlAttribute("id")]
		public string GuidIdText {
			get { return guidId.ToString();       }
			set { guidId = new GuidId(new System.Guid(value.Substring(2))); }
		}

		[XmlAttribute("name")]
		public string Name {
			get { return name; }
			set { name = value; }
		}
		
		[XmlAttribute("comment")]
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}
		
		[XmlAttribute("identifierprefix")]
		public string IdentifierPrefix {
			// An empty prefix reads as null, so the serializer leaves the attribute out when
			// saving, and GroupsRoot.LocateMatchingCustomGroup never matches it.
			get { return (identifierPrefix == "") ? null : identifierPrefix; }
			set { identifierPrefix = value; }
		}
		
		/// <summary>
		/// Sub-groups are repeated group child elements with no wrapping list element. With no
		/// setter, the serializer fills the existing collection through Groups.Add.
		/// </summary>
		[XmlElement("group", typeof(Group))]
		public Groups Items {
			get { return groups; }
		}
		
		[XmlAttribute("included")]
		public IncludedStates IncludedState {
			get { return includedState;      }
			// The notification runs on every assignment, including during deserialization and when
			// the value is unchanged.
			set {
				includedState = value;
				OnIncludeStateChanged();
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

		/// <summary>
		/// The modifications that refer to this group, filled by LocalDataStorage.ResetGroupAssignment.
		/// </summary>
		[XmlIgnore()]
		public Modifications Modifications {
			get { return modifications; }
		}

		[XmlIgnore()]
		public Group Parent {
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// Default inherits the state of the parent group; a top-level group in Default is not
		/// included.
		/// </summary>
		[XmlIgnore()]
		public bool IsIncluded {
			get {
				if (includedState == IncludedStates.Default)
					return parent != null && parent.IsIncluded;
				return includedState == IncludedStates.Included;
			}
		}

		/// <summary>
		/// True when a modification in this group or in one of its sub-groups has a validation error.
		/// </summary>
		[XmlIgnore()]
		public bool ValidationError {
			get {
				foreach (Modification modification in modifications)
					if (modification.ValidationError)
						return true;
				foreach (Group group in groups)
					if (group.ValidationError)
						return true;
				return false;
			}
		}

		/// <summary>
		/// The state of this group decides that of its sub-groups and modifications, so all of them
		/// are told.
		/// </summary>
		internal void OnIncludeStateChanged()
		{
			// Order: this group's own listeners, then each sub-group recursively, then this
			// group's modifications. A modification referenced by both a group and one of its
			// sub-groups is notified once for each of them.
			if (IncludeStateChanged != null)
				IncludeStateChanged(this);
			foreach (Group group in groups)
				group.OnIncludeStateChanged();
			foreach (Modification modification in modifications)
				modification.OnIncludeStateChanged();
		}

		internal void OnValidationStateChanged()
		{
			if (ValidationStateChanged != null)
				ValidationStateChanged(this);
			// Walks up to the top, because each enclosing group's ValidationError includes its
			// sub-groups, so each of them raises its event too.
			if (parent != null)
				parent.OnValidationStateChanged();
		}

		internal void ClearItems()
		{
			// Replaces the collection instead of emptying it, so a Groups object taken from Items
			// earlier still holds the old sub-groups.
			groups = new Groups();
		}

		internal void ClearModifications()
		{
			// AssignParents calls this before the modification lists are built anew, so a
			// modification that left the group does not stay listed.
			modifications = new Modifications();
		}

		public int Count { get { return Items.Count; } }
		public Group this[int index] { get { return Items[index];  } }
	}
}
