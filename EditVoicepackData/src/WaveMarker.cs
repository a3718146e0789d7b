using System;
using System.Collections;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// A named position (in samples) in a wave. Stored in the RIFF as a cue point with a label.
	/// </summary>
	[XmlType(TypeName="marker", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class WaveMarker
	{
		private uint   position;
		private string name = "";

		public event EventHandler PositionChanged;

		public WaveMarker() {}

		public WaveMarker(uint position, string name)
		{
			this.position = position;
			this.name     = name;
		}

		[XmlAttribute("position")]
		public uint Position {
			get { return position; }
			set {
				position = value;
				if (PositionChanged != null) {
					PositionChanged(this, EventArgs.Empty);
				}
			}
		}

		[XmlAttribute("name")]
		public string Name {
			get { return name; }
			set { name = value; }
		}
	}

	/// <summary>
	/// The object added or removed, and its index in the collection.
	/// </summary>
	public class CollectionAlteredEventArgs : EventArgs
	{
		private object obj;
		private int    index;

		public CollectionAlteredEventArgs(object obj, int index)
		{
			this.obj   = obj;
			this.index = index;
		}

		public object Obj   { get { return obj; } }
		public int    Index { get { return index; } }
	}

	/// <summary>
	/// Markers kept in order of position. Add returns the index the marker was put at, and a marker
	/// whose position changes moves to its new place.
	/// </summary>
	public class WaveMarkerCollection : CollectionBase
	{
		public event EventHandler MarkerAdded;
		public event EventHandler MarkerRemoved;

		public WaveMarkerCollection() {}

		public int Add(WaveMarker marker)
		{
			int index = 0;
			while (index < Count && this[index].Position <= marker.Position) {
				index++;
			}
			InnerList.Insert(index, marker);
			marker.PositionChanged += new EventHandler(OnPositionChanged);
			if (MarkerAdded != null) {
				MarkerAdded(this, new CollectionAlteredEventArgs(marker, index));
			}
			return index;
		}

		public WaveMarker this[int index] {
			get { return (WaveMarker) InnerList[index]; }
		}

		public int IndexOf(WaveMarker marker)
		{
			return InnerList.IndexOf(marker);
		}

		protected override void OnClear()
		{
			foreach (WaveMarker marker in InnerList) {
				marker.PositionChanged -= new EventHandler(OnPositionChanged);
			}
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			((WaveMarker) value).PositionChanged -= new EventHandler(OnPositionChanged);
			if (MarkerRemoved != null) {
				MarkerRemoved(this, new CollectionAlteredEventArgs(value, index));
			}
		}

		private void OnPositionChanged(object sender, EventArgs e)
		{
			WaveMarker marker = (WaveMarker) sender;
			InnerList.Remove(marker);
			int index = 0;
			while (index < Count && this[index].Position <= marker.Position) {
				index++;
			}
			InnerList.Insert(index, marker);
		}
	}
}
