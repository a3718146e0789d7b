using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// The list is protected so subclasses can reach it directly. XmlSerializer fills it through
	/// the typed Add and Add(object).
	/// </summary>
	public class Groups : IEnumerable
	{
		protected ArrayList list = new ArrayList();

		public Groups() {}
		
		public void Add(Group group)
		{
			list.Add(group);
		}

		public void Add(object group)
		{
			Add((Group) group);
		}
		
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	
		/// <summary>
		/// Removes by reference equality, because Group does not override Equals.
		/// </summary>
		public void Remove(Group group)
		{
			list.Remove(group);
		}

		/// <summary>
		/// The groups from this level down to the group with the given id, that group last. Empty
		/// when no group has the id.
		/// </summary>
		public Group[] GetPathToGroup(GuidId guidId)
		{
			foreach (Group group in list)
			{
				if (group.GuidId.Equals(guidId))
					return new Group[] { group };
				Group[] path = group.Items.GetPathToGroup(guidId);
				if (path.Length > 0)
				{
					Group[] result = new Group[path.Length + 1];
					result[0] = group;
					path.CopyTo(result, 1);
					return result;
				}
			}
			return new Group[0];
		}

		public int Count { get { return list.Count; } }
		public Group this[int index]  { get { return (Group) list[index]; } }
	}
}
