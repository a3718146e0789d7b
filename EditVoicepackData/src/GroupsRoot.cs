/*
 * Top of the group tree, written as the groups element with a timestamp and its top-level groups
 * as repeated group children. LocateMatchingCustomGroup maps a modification identifier to a group
 * by comparing the first word of the identifier with the groups' identifier prefixes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	[XmlType(TypeName="groups", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class GroupsRoot
	{
		/// <summary>
		/// Has no initializer, so a new root holds DateTime.MinValue until a file is read or
		/// LocalDataStorage.SetGroupsDirty stamps it.
		/// </summary>
		private DateTime timestamp;
		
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
		
		[XmlElement("group", typeof(Group))]
		public Groups Items {
			get { return groups; }
		}

		private Groups groups    = new Groups();
		public int            Count { get { return Items.Count; } }
		public Group          this[int index]  { get { return Items[index];  } }
		
		public Group LocateMatchingCustomGroup(string identifier)
		{
			// Only the first word counts, upper-cased: "AC_MODEL X" searches for "AC_MODEL". An
			// identifier with no space is used whole.
			int index = identifier.IndexOf(" ");
			if (index >= 0) {
				identifier = identifier.Substring(0, index);
			}
			return this.LocateMatchingCustomGroup(identifier.ToUpper(), groups);
		}
		
		private Group LocateMatchingCustomGroup(string identifierPrefix, Groups groups)
		{
			Group matchedGroup = null;
			foreach (Group group in groups)
			{
				// A later sibling with the same prefix replaces an earlier match. The sub-groups
				// of a group are searched only while nothing at all has matched yet.
				if (group.IdentifierPrefix == identifierPrefix) {
					matchedGroup = group;
				}
				if (matchedGroup == null) {
					matchedGroup = LocateMatchingCustomGroup(identifierPrefix, group.Items);
				}
			}
			
			return matchedGroup;
		}
	}
}
