/*
 * Keeps deletion records in insertion order in an ArrayList. The object overload of Add is there
 * for XmlSerializer, and its cast throws for anything that is not a DeletedModification.
 */
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DeletedModifications : IEnumerable
	{
		private ArrayList list = new ArrayList();
		
		#region Constructors
		
		public DeletedModifications() {}
		
		#endregion
		
		#region Methods
		
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public void Add(DeletedModification modification)
		{
			list.Add(modification);
		}

		public void Add(object modification)
		{
			Add((DeletedModification) modification);
		}

		/// <summary>
		/// DeletedModification does not override Equals, so only the very same instance is found
		/// and removed.
		/// </summary>
		public void Remove(DeletedModification modification)
		{
			list.Remove(modification);
		}

		public void Clear()
		{
			list.Clear();
		}

		public int Count
		{
			get { return list.Count; }
		}

		public DeletedModification this[int index] { get { return (DeletedModification) list[index]; } }
		
		#endregion
	}
}
