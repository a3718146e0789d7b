using System;
using System.Collections;

namespace EditVoicepack {
	/// <summary>
	/// Represents a collection of DiviatingCallsign objects
	/// serialized in the .evpkg file.
	/// </summary>
	public class DiviatingCallsignCollection : CollectionBase {
		/// <summary>
		/// Used by TypeConverter to create a new DiviatingCallsignCollection instance
		/// during deserializing the XML file.
		/// </summary>
		public DiviatingCallsignCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DiviatingCallsignCollection"/> class.
		/// </summary>
		/// <param name="collection">The collection.</param>
		public DiviatingCallsignCollection(ICollection collection) {
			// Adds references to the given elements; they are shared with the source collection.
			InnerList.AddRange(collection);
		}

		/// <summary>
		/// Add a element to the collection.
		/// </summary>
		/// <param name="diviatingCallsign">DiviatingCallsign element to add.</param>
		/// <returns>Index of added element.</returns>
		public int Add(DiviatingCallsign diviatingCallsign) {
			return InnerList.Add(diviatingCallsign);
		}
		/// <summary>
		/// Add multiple element to the collection.
		/// </summary>
		/// <param name="c">DiviatingCallsign elements to add.</param>
		public void AddRange(ICollection c) {
			InnerList.AddRange(c);
		}

		/// <summary>
		/// Delete a element from the collection.
		/// </summary>
		/// <param name="diviatingCallsign">DiviatingCallsign to delete.</param>
		public void Remove(DiviatingCallsign diviatingCallsign) {
			InnerList.Remove(diviatingCallsign);
		}

		/// <summary>
		/// Gets or sets the <see cref="EditVoicepack.DiviatingCallsign"/> at the specified index.
		/// </summary>
		/// <value>
		/// The <see cref="EditVoicepack.DiviatingCallsign"/>.
		/// </value>
		public DiviatingCallsign this[int index] {
			get {
				return (DiviatingCallsign)InnerList[index];
			}
			set {
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="EditVoicepack.DiviatingCallsign"/> with the specified id,
		/// or <c>null</c> if there is none.
		/// </summary>
		public DiviatingCallsign this[Guid id] {
			// A linear search that returns the first match; if ids are duplicated, later entries
			// are never found.
			get {
				foreach (DiviatingCallsign dc in InnerList) {
					if (dc.Id == id) {
						return dc;
					}
				}
				
				return null;
			}
		}
		/// <summary>
		/// Gets the index of a DiviatingCallsign.
		/// </summary>
		/// <param name="diviatingCallsign">DiviatingCallsign to search for.</param>
		/// <returns>Index of element.</returns>
		public int IndexOf(DiviatingCallsign diviatingCallsign) {
			return InnerList.IndexOf(diviatingCallsign);
		}

		/// <summary>
		/// Determines whether the specified DiviatingCallsign exists.
		/// </summary>
		/// <param name="diviatingCallsign">DiviatingCallsign to search for.</param>
		/// <returns>
		/// 	<c>true</c> if element is found; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(DiviatingCallsign diviatingCallsign) {
			return InnerList.Contains(diviatingCallsign);
		}

		/// <summary>
		/// Convert it to a fixed array.
		/// </summary>
		/// <returns>A new array of DiviatingCallsigns.</returns>
		public DiviatingCallsign[] ToArray() {
			return (DiviatingCallsign[])InnerList.ToArray(typeof(DiviatingCallsign));
		}

		/// <summary>
		/// Clone this instance to a new object.
		/// </summary>
		/// <returns>A new collection holding the same elements.</returns>
		public DiviatingCallsignCollection Clone() {
			// A shallow copy; both collections share the same callsign objects.
			return new DiviatingCallsignCollection(InnerList);
		}
	}
}
