/*
 * Checks a modification that forces a variation. It is flagged when Flight Simulator has no entry
 * for its identifier, or when the forced variation is past the last one available. Rejected
 * modifications and those that force no variation are skipped. The two fields decide which advice
 * Description gives.
 */
using System;

namespace EditVoicepack
{
	internal class ValidatorForceVariationNotFound : Validator
	{
		bool identifierFound;
		int maxVariation;
		
		private ValidatorForceVariationNotFound( bool identifierFound, int maxVariation ) : base()
		{
			this.identifierFound = identifierFound;
			this.maxVariation = maxVariation;
		}

		public override string Code { get { return "OverrideIdentifierNotInFS"; } }
		public override string Text { get { return "Forcing override of non-existing variation."; } }
		public override string Description 
		{ 
			get 
			{
				if (!identifierFound)
				{
					return "Flight Simulator does not include any entry with the specified identifier.";
				}
				else
				{
					if (maxVariation==0)
					{
						return "Flight Simulator does not have any variations available for the specified identifier. You should set the forced variation to zero.";
					}
					else
					{
						return string.Format( "Flight Simulator only contains variations 0 to {0} (both inclusive). You should set the forced variation in this range.", maxVariation );
					}
				}

			} 
		}
		
		public static Validator Validate( GvpHandler gvpHandler, LocalDataStorage localDataStorage, Modification m )
		{
			// Do not validate Rejected entries
			if ( m.Request != null && m.Request.State == States.Rejected ) return null;
			Validator v=null;

			if ( !m.UseVariation ) return null;

			// The lookup uses the exact identifier, without removing spaces.
			GvpIdentifier identifier = gvpHandler.IdentifierCollection[ m.Identifier ];
			if ( identifier == null )
			{
				v = new ValidatorForceVariationNotFound( false, 0 );
			}
			else
			{
				// Valid variations run from 0 to Count-1. With Count 3, variation 3 is flagged and
				// Description names 0 to 2; with Count 1 the maximum is 0, and the advice is to
				// set the forced variation to zero.
				if ( identifier.Count <= m.Variation )
				{
					v = new ValidatorForceVariationNotFound( true, identifier.Count - 1 );
				}
			}
			return v;
		}
	}
}
