/*
 * Exception for a custom modification whose source data is not available. The Modification
 * constructor builds the message from the modification's IdentifierName. The other three
 * constructors pass their arguments straight to ApplicationException, including the one that
 * rebuilds the exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace EditVoicepack
{
	internal class SourceDataNotAvailableException : ApplicationException
	{
		public SourceDataNotAvailableException( Modification m ) : 
			base( "The following custom modification is not valid for this version of Flight Simulator, and it should be deleted: " + m.IdentifierName )
		{
		}

		public SourceDataNotAvailableException (string message) : base (message)
		{
		}
		
		public SourceDataNotAvailableException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
		
		public SourceDataNotAvailableException (string message, Exception innerException) : base (message, innerException)
		{
		}
	}
}
