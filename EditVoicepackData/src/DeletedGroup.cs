using System;
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// A group that has been removed, kept with its id and the time of removal so that updates can
	/// remove it too.
	/// </summary>
	public class DeletedGroup : IComparable
	{
		private GuidId   guidId;
		private DateTime timestamp = DateTime.UtcNow;

		public DeletedGroup() {}

		public DeletedGroup(Group group)
		{
			this.guidId = group.GuidId;
		}

		[XmlIgnore()]
		public GuidId GuidId {
			get { return guidId; }
			set { guidId = value; }
		}

		[XmlAttribute("idref")]
		public string GuidIdText {
			get { return guidId.ToString(); }
			set { guidId = new GuidId(new Guid(value.Substring(2))); }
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
		/// Orders by id, and compares with a GuidId as well, so that the collection can be searched
		/// by id.
		/// </summary>
		public int CompareTo(object obj)
		{
			GuidId other = (obj is DeletedGroup) ? ((DeletedGroup) obj).GuidId : (GuidId) obj;
			return string.CompareOrdinal(GuidIdText, other.ToString());
		}
	}

	/// <summary>
	/// The deleted groups of the data file.
	/// </summary>
	public class DeletedGroupCollection : CollectionBase
	{
		public DeletedGroupCollection() {}

		public int Add(DeletedGroup deletedGroup)
		{
			return InnerList.Add(deletedGroup);
		}

		public int Add(Group group)
		{
			return Add(new DeletedGroup(group));
		}

		public DeletedGroup this[int index] {
			get { return (DeletedGroup) InnerList[index]; }
		}

		public void Sort()
		{
			InnerList.Sort();
		}

		/// <summary>
		/// The index of the entry with the given id, negative when there is none. The collection
		/// must be sorted.
		/// </summary>
		public int BinarySearch(GuidId guidId)
		{
			return InnerList.BinarySearch(guidId);
		}

		/// <summary>
		/// The id of the last deleted group, which is taken out of the collection, or a new id when
		/// the collection is empty.
		/// </summary>
		public GuidId ReuseGuidId()
		{
			if (Count == 0)
				return GuidId.NewGuid();
			GuidId guidId = this[Count - 1].GuidId;
			RemoveAt(Count - 1);
			return guidId;
		}
	}
}
