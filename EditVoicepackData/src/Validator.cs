using System;
using System.Collections;
using System.Globalization;

namespace EditVoicepack
{
	/// <summary>
	/// Base class for the checks on a modification. Results are sorted by Text and then
	/// Description, ignoring case.
	/// </summary>
	public abstract class Validator : IComparable
	{
		static bool runAdminClientValidators = false;
		static protected CultureInfo culture = new CultureInfo("en-US"); // Used when comparing strings

		protected Validator()
		{
		}

		public abstract string Code {get;}
		public abstract string Text {get;}
		public abstract string Description {get;}
		public virtual bool CanOverride {get {return true;}}

		///
		/// This property is a little hack reserved for use only on the EditVoicepack admin machine. It should always
		/// be false, so that users of EditVpAdmin aren't able to make validator errors false positives.
		///
		public static bool RunAdminClientValidators
		{
			get {return runAdminClientValidators;}
			set {runAdminClientValidators = value;}
		}

		/// <summary>
		/// Counts normalized identifiers first, because ValidatorDuplicate needs the totals across
		/// all modifications before any single one is checked.
		/// </summary>
		public static void Validate( GvpHandler gvpHandler, LocalDataStorage localDataStorage )
		{
			// For checking that there are no same identifiers in two modifications,
			// Class to contain number of occurences of each identifier
			Hashtable numberOfOccurencies = new Hashtable( localDataStorage.Modifications.Count );

			// Iterate through all modifications and count each occurance
			string identifier;
			object o;
			foreach ( Modification m in localDataStorage.Modifications )
			{
				if ( m.IsIncluded )
				{
					// Rejected and not-included modifications are not counted, so they never cause
					// a duplicate warning on other modifications.
					if ( m.Request==null || m.Request.State!=States.Rejected ) // do not validate rejected entries
					{
						// Spaces and hyphens are removed, so "AIRLINE FOO-BAR" and "AIRLINEFOOBAR"
						// count as the same identifier.
						identifier = m.Identifier.Replace( " ", "").Replace ("-", "");
						o = numberOfOccurencies[ identifier ];
						if ( o == null )
						{
							numberOfOccurencies.Add( identifier, 1 );
						}
						else
						{
							numberOfOccurencies[ identifier ] = ((int)o) + 1;
						}
					}
				}
			}

			// Hashtable datastructure for storing callsigns that deviates from the airline names.
			{
				Hashtable diviatingCallsigns = new Hashtable( localDataStorage.DiviatingCallsigns.Count );
				foreach ( DiviatingCallsign c in localDataStorage.DiviatingCallsigns )
				{
					// Add the airline name as the key (with the identifier prefix)
					diviatingCallsigns.Add( "AIRLINE" + c.Airline.Replace( " ", "").Replace ("-", "").ToUpper(), c );
				}

				// Iterate through all modifications and validate them all
				foreach ( Modification m in localDataStorage.Modifications )
				{
					Validate( gvpHandler, localDataStorage, numberOfOccurencies, diviatingCallsigns, m );
				}
			}
		}
		
		/// <summary>
		/// Runs every check on one modification and stores the sorted violations on it. The array
		/// is empty when nothing fails.
		/// </summary>
		private static void Validate( GvpHandler gvpHandler, LocalDataStorage localDataStorage, Hashtable numberOfOccurencies, Hashtable diviatingCallsigns, Modification m )
		{
			ArrayList validatorArray = new ArrayList();

			// 1. Check is identifier is already in the game
			Validator v;
			
			// 1
			v = ValidatorAlreadyInFS.Validate( gvpHandler, localDataStorage, m );
			if ( v != null ) validatorArray.Add( v );

			// 2
			v = ValidatorForceVariationNotFound.Validate( gvpHandler, localDataStorage, m );
			if ( v != null ) validatorArray.Add( v );

			// 3.
			v = ValidatorMissingData.Validate( m );
			if ( v != null ) validatorArray.Add( v );

			// 4.
			v = ValidatorDuplicate.Validate( m, numberOfOccurencies  );
			if ( v != null ) validatorArray.Add( v );

			// 5.
			v = ValidatorPhraseMatchIdentifier.Validate( m );
			if ( v != null ) validatorArray.Add( v );

			// 6.
			v = ValidatorPhraseCase.Validate( m );
			if ( v != null ) validatorArray.Add( v );

			// 7.
			v = ValidatorCommentFormat.Validate( m );
			if ( v != null ) validatorArray.Add( v );

			// 8.
			v = ValidatorDiviatingCallsign.Validate( m, gvpHandler, localDataStorage, diviatingCallsigns );
			if ( v != null ) validatorArray.Add( v );

			// 9.
			v = ValidatorAirportIdentifierFormat.Validate( m );
			if ( v != null ) validatorArray.Add( v );

			// 10.
			if ( RunAdminClientValidators )
			{
				v = ValidatorAdminReadyForUpdate.Validate( m );
				if ( v != null ) validatorArray.Add( v );
			}

			// Save validationsarray
			validatorArray.Sort();
			m.ValidationViolations = (Validator[]) validatorArray.ToArray( typeof ( Validator ) );
		}

		public int CompareTo(object obj)
		{
			Validator v = obj as Validator;
			if ( v == null ) throw new ArgumentException( "Comapring a Validator to something else!" );

			// Case-insensitive ordering by Text. Description breaks ties between validators with
			// the same Text.
			int i = Text.ToLower().CompareTo( v.Text.ToLower() );
			if ( i == 0 ) i = Description.ToLower().CompareTo ( v.Description.ToLower() );
			return i;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
