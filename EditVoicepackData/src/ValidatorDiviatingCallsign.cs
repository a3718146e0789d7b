/*
 * Warns when an airline modification belongs to one of the airlines known to use a callsign that
 * differs from its name, and reports the correct callsign. Validator.Validate builds the lookup
 * table, keyed by AIRLINE plus the airline name with spaces and hyphens removed and in upper case.
 * Here the modification's identifier is stripped the same way, but not upper-cased, and then
 * looked up. Availability records where the correct callsign already exists, which changes only
 * the wording of Description.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
	public class ValidatorDiviatingCallsign : Validator
	{
		enum Availability
		{
			NotAvailable,
			FlightSimulator,
			EditVoicepack,
		}
		string airline;
		string callsign;
		Availability availability;
		private ValidatorDiviatingCallsign( string airline, string callsign, Availability availability ) : base()
		{
			this.airline = airline;
			this.callsign = callsign;
			this.availability = availability;
		}

		public override string Code { get { return "DiviatingCallsign"; } }
		public override string Text { get { return string.Format( "The correct callsign is '{0}'.", this.callsign ); } }
		public override string Description
		{
			get
			{
				string availabilityText = "";

				switch ( this.availability )
				{
					case Availability.EditVoicepack:
						availabilityText = "The correct callsign is already available in EditVoicepack.";
						break;
					case Availability.FlightSimulator:
						availabilityText = "The correct callsign is already available in Flight Simulator.";
						break;
					case Availability.NotAvailable:
						availabilityText = "The correct callsign is not currently available, but can be created with EditVoicepack.";
						break;
				}

				return string.Format( "A number of airlines use a callsign that diviated from the name of the airline. {0}", availabilityText ); 
			} 
		}

		public static Validator Validate( Modification m, GvpHandler gvpHandler, LocalDataStorage localDataStorage, Hashtable diviatingCallsigns )
		{
			// Do not validate Rejected entries
			if ( m.Request != null && m.Request.State == States.Rejected ) return null;

			// Get airine name, clean it, test it
			string airlineIdentifier = m.Identifier.Replace( " ", "").Replace ("-", "");
			// Gennemgå liste over kendte callsign der afviger - og giv advarsel om dem!
			DiviatingCallsign d = (DiviatingCallsign) diviatingCallsigns[ airlineIdentifier ];
			// The validator is returned whenever the airline is listed, even when the correct
			// callsign is already available.
			if ( d != null )
			{
				// Check availability
				Availability a = Availability.NotAvailable;

				// Flight Simulator is checked first; the local modifications are searched only
				// when it has no entry, and there the match must be exact on the prefixed
				// upper-case callsign.
				string officialCallsign = "AIRLINE " + d.Callsign.ToUpper( culture );
				if ( gvpHandler.LookupIdentifierNoSpace( officialCallsign ) != null )
				{
					a = Availability.FlightSimulator;
				}
				else
				{
					foreach ( Modification m2 in localDataStorage.Modifications )
					{
						if ( m2.Identifier == officialCallsign )
						{
							a = Availability.EditVoicepack;
							break;
						}
					}
				}

				// Return validator
				return new ValidatorDiviatingCallsign( d.Airline, d.Callsign, a );
			}
			else 
				return null; // No diviating callsign found
		}
	}

}
