/*
 * Stores modifications in a Hashtable keyed by GuidId, so lookup by id is direct and each id
 * appears once. Enumeration gives the values in the Hashtable's own order, not the order they were
 * added.
 */
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class Modifications : IEnumerable
	{
		private Hashtable table = new Hashtable();
		
		#region Constructors
		
		public Modifications() {}
	
		#endregion
		
		#region Methods
		
		public IEnumerator GetEnumerator()
		{
			return table.Values.GetEnumerator();
		}

		public void Add(Modification modification)
		{
			// Hashtable.Add throws ArgumentException for an id already present.
			table.Add(modification.GuidId, modification);
		}

		public void Add(object modification)
		{
			Add((Modification) modification);
		}
		
		/// <summary>
		/// Returns null for an id that is not present.
		/// </summary>
		public Modification this[GuidId guidId] { get { return (Modification) table[guidId]; } }

		public void Remove(Modification modification)
		{
			table.Remove(modification.GuidId);
		}

		public int Count
		{
			get { return table.Count; }
		}

		#endregion
	}
}
