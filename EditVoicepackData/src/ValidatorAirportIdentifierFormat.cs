/*
 * Flags an airport modification whose IdentifierName is not 3 or 4 uppercase letters or digits;
 * other identifier types are never flagged.
 */
using System.Text.RegularExpressions;

namespace EditVoicepack
{
	public class ValidatorAirportIdentifierFormat : Validator
	{
		private ValidatorAirportIdentifierFormat() : base()
		{
		}

		/// <summary>
		/// The pattern is anchored at both ends, so ABCD and AB1 pass while AB and ABCDE fail; abcd
		/// also fails because no ignore-case option is set.
		/// </summary>
		static Regex regex = new Regex( @"^[A-Z0-9]{3,4}$" );

		public override string Code { get { return "IdentifierAirportNotMatching"; } }
		public override string Text { get { return "The identifer is not written correctly for an airport."; } }
		public override string Description { get { return "The identifier should match the airport code in Flight Simulator. Flight Simulator is mostly using the 4 letter ICAO code, but some smaller airfieds have a code with three letters and digits."; } }

		public static Validator Validate( Modification m )
		{
			if ( m.IdentifierType == "AIRPORT" )
			{
				if ( regex.IsMatch( m.IdentifierName ) ) 
					return null;
				else 
					return new ValidatorAirportIdentifierFormat();
			}
			else
			{
				return null;
			}
		}
	}
}
