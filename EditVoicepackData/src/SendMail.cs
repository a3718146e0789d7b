/*
 * Mails the submitter of a request once its review is finished. Send is the only entry point: it
 * does nothing while the request is pending or has no email address. Otherwise it constructs a
 * SendMail, whose constructor starts a below-normal-priority thread that builds the message and
 * sends it. The caller returns at once without waiting, and the thread reads the Request when it
 * runs, so it sees the field values of that moment.
 */
using System;
using System.Text;
using System.Threading;
using System.Web.Mail;

namespace EditVoicepack
{
	public class SendMail
	{
		private Request r;

		/// <summary>
		/// Private, so a SendMail is created only through Send.
		/// </summary>
		private SendMail( Request r )
		{
			this.r = r;

			Thread t = new Thread( new ThreadStart( DoSend ) );
			t.Name = "SendMail";
			t.Priority = ThreadPriority.BelowNormal;
			t.Start();
		}

		private void DoSend()
		{
			MailMessage m = new MailMessage();

			m.From = "reviewer@voicepack.example";
			m.To = r.Email;
			m.Subject = 
				string.Format( 
					"EditVoicepack Modification Request - {0}: {1}", 
					r.State.ToString(),
					r.Modification.Identifier );
			
			StringBuilder s = new StringBuilder();
			s.AppendFormat( "{0},\r\n\r\n", r.Name );
			s.AppendFormat( "Your EditVoicepack modification request for '{0}' has been {1} by {2}.\r\n\r\n", r.Modification.Identifier, r.State.ToString().ToLower(), r.ReviewerName );
			// Approved gets the thank-you paragraph; every other state gets the rejection wording.
			if ( r.State == States.Approved )
			{
				s.Append( "EditVoicepack users around the world are already now receiving updated modifications based on your request. " );
				s.Append( "Thank you for helping to improve EditVoicepack for all users.\r\n\r\n" );
			}
			else // .. rejected
			{
				s.Append( "Even though this request was rejected, your effort to improve the quality of EditVoicepack for all users is appriciated.\r\n\r\n" );
			}

			// The reviewer comment block is left out when the comment is empty.
			if (r.StateChangeComment != "")
			{
				s.Append( "Reviewer comment:\r\n" );
				s.Append( r.StateChangeComment );
				s.Append( "\r\n\r\n" );
			}

			s.Append( "Please visit http://voicepack.example/FlightSimulator/EditVoicepack to see the status of this or other requests.\r\n\r\n" );

			s.Append( "Regards,\r\n");
			s.Append( r.ReviewerName );
			s.Append( "\r\n\r\n" );

			s.Append( "-------------------------\r\n" );

			s.AppendFormat( "This email has been automatically generated and sent to the address '{0}' ", r.Email );
			s.Append( "as this address was entered into EditVoicepack (http://voicepack.example/FlightSimulator/EditVoicepack). " );
			s.Append( "No more emails will be sent due to this specific request; however other requests in the system might generate emails to the same email address. " );
			s.Append( "If you have not uploaded any data with EditVoicepack, another person has entered your email address into the system. If this is the case, please send a mail to reviewer@voicepack.example." );

			m.Body = s.ToString();
			
			SmtpMail.SmtpServer = "smtp.xs4all.nl";
			// A send that fails (server unreachable, message refused) ends here: nothing waits on
			// this thread, and an exception escaping it would end the whole process.
			try
			{
				SmtpMail.Send( m );
			}
			catch
			{
			}
		}

		public static void Send( Request r )
		{
			if ( r.State != States.Pending && r.Email != "")
				new SendMail( r );
		}

		
	}
}
