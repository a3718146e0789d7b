/*
 * Ordered list of one voice's sound segments, with index access, swapping of neighbours and
 * removal; the list order is the order written to the file.
 */
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class SoundSegments : IEnumerable
	{
		private ArrayList list = new ArrayList();
		
		#region Constructors
		
		public SoundSegments() {}
		
		public void Add(SoundSegment soundSegment)
		{
			list.Add(soundSegment);
		}

		public void Add(object soundSegment)
		{
			Add((SoundSegment) soundSegment);
		}
		
		public SoundSegment this[int index] { get { return ((SoundSegment) list[index]); } }
		
		#endregion
		
		#region Methods
		
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
		
		public int Count
		{
			get { return list.Count; }
		}

		/// <summary>
		/// Exchanges the segment at firstIndex with the one after it: Swap(0) on [A, B, C] gives
		/// [B, A, C]. firstIndex must be below Count - 1, or ArrayList throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void Swap(int firstIndex)
		{
			object temp = list[firstIndex];
			list[firstIndex]     = list[firstIndex + 1];
			list[firstIndex + 1] = temp;
		}
		
		public void Remove(SoundSegment segment)
		{
			list.Remove(segment);
		}
		
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}
		
		public void Clear()
		{
			list.Clear();
		}
		
		/// <summary>
		/// Deep copy: each segment is cloned, so edits to the copy leave this list's segments
		/// unchanged.
		/// </summary>
		public SoundSegments Clone()
		{
			SoundSegments clone = new SoundSegments();
			foreach (SoundSegment segment in this) 
			{
				clone.Add(segment.Clone());
			}
			return clone;
		}
		
		#endregion
	}
}
