/*
 * Flags a modification whose identifier Flight Simulator already has, unless the modification is
 * rejected or forces a variation. The validator keeps both the name found in Flight Simulator and
 * the modification's own name, and Description chooses its advice by whether the two differ.
 */
namespace EditVoicepack
{
	internal class ValidatorAlreadyInFS : Validator
	{
		string originalIdentifier;
		string newIdentifier;
		
		private ValidatorAlreadyInFS( string originalIdentifier, string newIdentifier ) : base()
		{
			this.originalIdentifier = originalIdentifier;
			this.newIdentifier = newIdentifier;
		}

		public override string Code { get {return "IdentifierInFS"; } }
		public override string Text { get {return "Already included in Flight Simulator."; } }
		public override string Description 
		{ 
			get 
			{
				// This is a plain string comparison, so names that differ only in case count as
				// different.
				if ( originalIdentifier != newIdentifier )
				{
					return string.Format( "This entry is already present in Flight Simulator as \"{0}\". You should adjust your aircrafts to use Flight Simulators entry, instead of adding this modification.", originalIdentifier ); 
				}
				else
				{
					return string.Format( "This entry is already present in Flight Simulator, so there is no need to add it. If you to use this modification instead of Flight Simulators entry, you should enable \"Force Validation\"." );
				}
			} 
		}
		
		/// <summary>
		/// Returns null when the lookup finds nothing.
		/// </summary>
		public static Validator Validate( GvpHandler gvpHandler, LocalDataStorage localDataStorage, Modification m )
		{
			// Do not validate Rejected entries
			if ( m.Request != null && m.Request.State == States.Rejected ) return null;

			// Check if this is a forced modification
			if ( m.UseVariation ) return null; // forced - no checking

			// Check if it is already present
			GvpIdentifier i = gvpHandler.LookupIdentifierNoSpace( m.Identifier );
			if ( i != null )
			{
				string existingIdentifier = i.Text;
				int firstSpacePosition = existingIdentifier.IndexOf(' ');
				// Everything up to and including the first space is removed, so PREFIX NAME
				// becomes NAME; text without a space is kept whole.
				if ( firstSpacePosition >= 0 ) existingIdentifier = existingIdentifier.Substring(firstSpacePosition+1);
				return new ValidatorAlreadyInFS( existingIdentifier, m.IdentifierName );
			}
			else
			{
				return null;
			}
		}
	}
}
