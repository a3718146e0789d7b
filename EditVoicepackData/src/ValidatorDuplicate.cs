/*
 * Flags a modification whose normalized identifier is shared with another included, non-rejected
 * modification. The counts come from Validator.Validate, which normalizes in the same way by
 * removing spaces and hyphens. So AIRLINE AB-C and AIRLINE ABC both become AIRLINEABC, reach a
 * count of 2, and are both flagged.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
	public class ValidatorDuplicate : Validator
	{
		private ValidatorDuplicate( ) : base()
		{
		}

		public override string Code { get {return "Duplicate"; } }
		public override string Text { get {return "Duplicate entry."; } }
		public override string Description { get {return "There is another modification with an identical identifier, or an identifier where the only difference is spaces."; } }

		public static Validator Validate( Modification m, Hashtable existingEntries )
		{
			// Do not validate Rejected entries
			if ( m.Request != null && m.Request.State == States.Rejected ) return null;
			if ( m.IsIncluded ) // Ignore delete-command modifications
			{
				string identifier = m.Identifier.Replace( " ", "" ).Replace("-","");
				// The key is always present, because this same included, non-rejected modification
				// was counted, so the cast sees at least 1.
				if ( (int) existingEntries[ identifier ] > 1 )
					return new ValidatorDuplicate();
				else
					return null;
			}
			return null;
		}

	}
}
