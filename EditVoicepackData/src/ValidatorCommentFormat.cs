/*
 * Checks a modification's comment against the format expected for upload, skipping rejected
 * requests. AC_MODEL and ATC_NAME only need a comment that is not blank; every other type must
 * match the regex. The identifier type is kept so that Description can explain the rule that
 * applied.
 */
using System;
using System.Text.RegularExpressions;

namespace EditVoicepack
{
	public class ValidatorCommentFormat : Validator
	{
		/// <summary>
		/// The comment must start and end with a non-space character, then have exactly one
		/// whitespace character, then a parenthesised part that starts and ends with a word
		/// character and closes the string. For example, Name (Country) passes, while
		/// Name(Country), Name followed by two spaces and (Country), and Name (Country) with a
		/// trailing space all fail.
		/// </summary>
		static Regex regex = new Regex( @"^\S(.*\S)?\s\(\w+(.+\w)?\)$" ); // starting with string, then space or parathesis, then name, closing with parethesis

		string identifierType;
		private ValidatorCommentFormat( string identifierType ) : base ()
		{
			this.identifierType = identifierType;
		}

		public override string Code { get { return "CommentFormat"; } }
		public override string Text { get { return "The comment is not in the recommended format for upload."; } }
		public override string Description 
		{
			get 
			{
				if ( identifierType == "AGENT_NAME" ) return "Modifications uploaded to the server should use the comment format \"AgentName (Country)\" - optionally additional information can be put between the agent name and the country.";
				if ( identifierType == "AIRPORT" ) return "Modifications uploaded to the server should use the comment format \"AirportName (Country)\" - optionally additional information can be put between the airport name and the country.";
				if ( identifierType == "AIRLINE" ) return "Modifications uploaded to the server should use the comment format \"AirlineName (Country)\" - optionally additional information can be put between the airline name and the country.";
				if ( identifierType == "AC_MODEL" ) return "The comment filed should not be empty if this modification is uploaded to the server.";
				if ( identifierType == "ATC_NAME" ) return "The comment filed should not be empty if this modification is uploaded to the server.";
				return "null";
			} 
		}

		public static Validator Validate( Modification m )
		{
			// Do not validate Rejected entries
			if ( m.Request != null && m.Request.State == States.Rejected ) return null;

			if ( m.IdentifierType == "AC_MODEL" || m.IdentifierType == "ATC_NAME" )
			{
				if ( m.Comment.Trim() == "" ) return new ValidatorCommentFormat(m.IdentifierType);
			}
			else
			{
				if ( !regex.IsMatch( m.Comment ) ) return new ValidatorCommentFormat(m.IdentifierType);
			}
			return null;
		}
	}
}
