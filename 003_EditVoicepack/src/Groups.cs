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

		public int Count { get { return list.Count; } }
		public Group this[int index]  { get { return (Group) list[index]; } }
	}
}
