/*
 * Wraps a Guid as an id with value equality and a text form made of the letters ID followed by the
 * lower-case GUID. The GuidIdText setters of the data classes strip those two letters again before
 * parsing.
 */
using System;

namespace EditVoicepack
{
	public class GuidId
	{
		private Guid guid;
		
		#region Constructors
		
		/// <summary>
		/// Defaults to an empty GUID.
		/// </summary>
		public GuidId() : this(Guid.Empty) {}
		
		public GuidId(Guid guid)
		{
			this.guid = guid;
		}

		#endregion
		
		#region Public methods
		
		private static string GetText(Guid guid)
		{
			return "ID" + guid.ToString().ToLower();
		}
		
		/// <summary>
		/// Returns a new instance on each call, and == is not overloaded, so compare the result
		/// with Equals.
		/// </summary>
		public static GuidId Empty()
		{
			return new GuidId(Guid.Empty);
		}
		
		public static GuidId NewGuid()
		{
			return new GuidId(Guid.NewGuid());
		}
		
		public override string ToString()
		{
			return GetText(guid);
		}

		/// <summary>
		/// Equality and hashing use the GUID alone, so equal ids act as one key in the Hashtables
		/// of LocalDataStorage and Modifications.
		/// </summary>
		public override bool Equals(object obj)
		{
			GuidId rhs = obj as GuidId;
		
			if (rhs == null) {
				return false;
			}
	
			return guid.Equals(rhs.guid);
		}

		public override int GetHashCode()
		{
			return guid.GetHashCode();
		}

		#endregion
	}
}
