using System;
using System.Collections;

namespace EditVoicepack {
	/// <summary>
	/// Represents a collection of DeletedDiviatingCallsign objects
	/// serialized in the .evpkg file.
	/// </summary>
	public class DeletedDiviatingCallsignCollection : CollectionBase {
		/// <summary>
		/// Used by TypeConverter to create a new DiviatingCallsignCollection instance
		/// during deserializing the XML file.
		/// </summary>
		public DeletedDiviatingCallsignCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeletedDiviatingCallsignCollection"/> class.
		/// </summary>
		/// <param name="collection">The collection.</param>
		public DeletedDiviatingCallsignCollection(ICollection collection) {
			// The new collection holds the same element objects as the source; the elements
			// themselves are not copied.
			InnerList.AddRange(collection);
		}

		/// <summary>
		/// Adds an element to the collection.
		/// </summary>
		/// <param name="deletedDiviatingCallsign">DiviatingCallsign element to add.</param>
		/// <returns>Index of added element.</returns>
		public int Add(DeletedDiviatingCallsign deletedDiviatingCallsign) {
			return InnerList.Add(deletedDiviatingCallsign);
		}
		/// <summary>
		/// Adds multiple elements to the collection.
		/// </summary>
		/// <param name="c">DiviatingCallsign elements to add.</param>
		public void AddRange(ICollection c) {
			InnerList.AddRange(c);
		}

		/// <summary>
		/// Deletes an element from the collection.
		/// </summary>
		/// <param name="deletedDiviatingCallsign">DiviatingCallsign to delete.</param>
		public void Remove(DeletedDiviatingCallsign deletedDiviatingCallsign) {
			InnerList.Remove(deletedDiviatingCallsign);
		}

		/// <summary>
		/// Gets or sets the <see cref="EditVoicepack.DeletedDiviatingCallsign"/> at the specified index.
		/// </summary>
		public DeletedDiviatingCallsign this[int index] {
			get {
				return (DeletedDiviatingCallsign)InnerList[index];
			}
			set {
				InnerList[index] = value;
			}
		}

		/// <summary>
		/// Gets the index of a DiviatingCallsign.
		/// </summary>
		/// <param name="deletedDiviatingCallsign">DiviatingCallsign to search for.</param>
		/// <returns>Index of element.</returns>
		public int IndexOf(DeletedDiviatingCallsign deletedDiviatingCallsign) {
			return InnerList.IndexOf(deletedDiviatingCallsign);
		}

		/// <summary>
		/// Determines whether the specified DiviatingCallsign exists.
		/// </summary>
		/// <param name="deletedDiviatingCallsign">DiviatingCallsign to search for.</param>
		/// <returns>
		/// 	<c>true</c> if element is found; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(DeletedDiviatingCallsign deletedDiviatingCallsign) {
			return InnerList.Contains(deletedDiviatingCallsign);
		}

		/// <summary>
		/// Converts the CollectionBase to a fixed array.
		/// </summary>
		/// <returns>A new array of DiviatingCallsigns.</returns>
		public DeletedDiviatingCallsign[] ToArray() {
			return (DeletedDiviatingCallsign[])InnerList.ToArray(typeof(DeletedDiviatingCallsign));
		}

		/// <summary>
		/// Clones this instance to a new object.
		/// </summary>
		/// <returns>A new collection holding the same elements.</returns>
		public DeletedDiviatingCallsignCollection Clone() {
			// A shallow copy: the list is new, but changes to an element show up in both
			// collections.
			return new DeletedDiviatingCallsignCollection(InnerList);
		}
		/// <summary>
		/// Gets the next available reusable id. If the collection holds deleted
		/// entries, the id of the last one is taken and that entry is removed;
		/// otherwise a new GUID is returned.
		/// </summary>
		/// <value>The reusable id.</value>
		public Guid ReusableId {
			get {
				// A fresh GUID is created even when a stored id is used in its place.
				Guid guid = Guid.NewGuid();
				if (Count != 0) {
					// Ids are reused last-in first-out, and reading this property removes the
					// entry, so each read gives out a different id.
					guid = this[Count - 1].Id;
					RemoveAt(Count - 1);
				}
				return guid;
			}
		}
	}
}
