/*
 * Refers from a modification to a group by id, written as an idref attribute, with the resolved
 * Group object kept beside it but not serialized. GroupReferences is the ordered list of these
 * that a modification owns. A loaded or cloned reference has only the id until
 * LocalDataStorage.ResetGroupAssignment sets Group.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="groupreference", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class GroupReference
	{
		private GuidId guidId;
		private Group  group;

		#region Constructors
		
		public GroupReference() {}
		
		/// <summary>
		/// Stores both the id and the object, so the reference can be used without waiting for
		/// ResetGroupAssignment.
		/// </summary>
		public GroupReference(Group group)
		{
			this.guidId = group.GuidId;
			this.group  = group;
		}

		#endregion
		
		#region Properties
		
		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}

		[XmlAttribute("idref")]
		public string GuidIdText {
			get { return guidId.ToString();       }
			set { guidId = new GuidId(new Guid(value.Substring(2))); }
		}

		/// <summary>
		/// The group referred to; set by LocalDataStorage.ResetGroupAssignment, null while the id is
		/// not found among the groups.
		/// </summary>
		[XmlIgnore()]
		public Group Group {
			get { return group; }
			set { group = value; }
		}

		#endregion
		
		#region Public methods

		/// <summary>
		/// Copies the id through its text, which builds a new GuidId. Group stays null, so
		/// Modification.IsIncluded passes over the clone until it is resolved again.
		/// </summary>
		public GroupReference Clone()
		{
			GroupReference clone = new GroupReference();
			clone.GuidIdText = GuidIdText;
			return clone;
		}
		
		#endregion
	}

	public class GroupReferences : IEnumerable
	{
		private ArrayList references = new ArrayList();
		
		#region Constructors
		
		public GroupReferences() {}
		
		#endregion
		
		#region Methods
		
		public void Add(GroupReference reference)
		{
			references.Add(reference);
		}

		/// <summary>
		/// Overload used by XmlSerializer when it fills the list; the cast throws for other types.
		/// </summary>
		public void Add(object reference)
		{
			Add((GroupReference) reference);
		}
		
		public IEnumerator GetEnumerator()
		{
			return references.GetEnumerator();
		}
		
		public int Count
		{
			get { return references.Count; }
		}

		public void Remove(GuidId guidId)
		{
			// Compares the text forms of the ids, which agree exactly when the GUIDs do. Only the
			// first match is removed, and the loop stops at once because the ArrayList enumerator
			// throws on its next step once the list has changed.
			foreach (GroupReference groupReference in references) 
			{
				if (groupReference.GuidId.ToString() == guidId.ToString()) 
				{
					references.Remove(groupReference);
					break;
				}
			}
		}
		
		public void Clear()
		{
			references.Clear();
		}

		public GroupReferences Clone()
		{
			GroupReferences clone = new GroupReferences();
			foreach (GroupReference groupReference in this) 
			{
				clone.Add(groupReference.Clone());
			}
			return clone;
		}
		
		public GroupReference this[int index] { get { return (GroupReference) references[index]; } }

		/// <summary>
		/// GuidId.Equals compares the GUID values, so a different GuidId instance holding the same
		/// GUID is found.
		/// </summary>
		public bool Contains(GuidId guidId)
		{
			foreach (GroupReference gr in references) {
				if (gr.GuidId.Equals(guidId)) {
					return true;
				}
			}
			return false;
		}
		
		#endregion
	}
}
