namespace EditVoicepack
{
	public class ValidatorAdminReadyForUpdate : Validator
	{
		string description;
		public ValidatorAdminReadyForUpdate( string description ) : base()
		{
			this.description = description;
		}

		public override bool CanOverride { get { return false; } }
		public override string Code { get {return "AdminNotReadyUpload"; } }
		public override string Description { get { return this.description; } }
		public override string Text { get { return "Unable to upload to server in current state."; } }

		/// <summary>
		/// Blocks upload while the request is still pending. An approved request is also blocked
		/// while any of its groups has a custom identifier prefix.
		/// </summary>
		public static Validator Validate( Modification m )
		{
			// 1. Check if there is a request for this modification, which has not been approved or rejected
			if ( m.Request != null && m.Request.State == States.Pending )
			{
				return new ValidatorAdminReadyForUpdate( "This modification has not been approved or rejected." );
			}
			// 2. If thera is a request, which has been approved, there must be no custom section prefix - so that it is included in the general section when uploading to the server again
			if ( m.Request != null && m.Request.State == States.Approved )
			{
				foreach ( GroupReference r in m.GroupReferences )
				{
					if ( r.Group.IdentifierPrefix != null )
					{
						return new ValidatorAdminReadyForUpdate( "This modification is present in the custom section." );
					}
				}
			}
			return null;
		}
	}
}
