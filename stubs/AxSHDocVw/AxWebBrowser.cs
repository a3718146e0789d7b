// Stand-in for AxSHDocVw.AxWebBrowser, the Windows Forms wrapper (made by aximp from
// shdocvw.dll) of the Internet Explorer browser ActiveX control, which does not exist
// outside Windows. It has only the members UpdateForm uses. It is a plain control, not an
// AxHost: Navigate fetches the page with WebClient and shows its text as it came (no HTML
// rendering), or the URL and the error when the fetch fails, and then raises
// DocumentComplete, as the browser does when a page has loaded. Like the ActiveX control, it
// creates its window when its initialization ends.
namespace AxSHDocVw
{
	using System;
	using System.ComponentModel;
	using System.Net;
	using System.Windows.Forms;

	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
	}

	public class AxWebBrowser : System.Windows.Forms.Control, ISupportInitialize
	{
		private System.Windows.Forms.RichTextBox pageText;
		private AxHost.State ocxState = null;

		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public AxWebBrowser()
		{
			this.pageText = new System.Windows.Forms.RichTextBox();
			this.pageText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageText.ReadOnly = true;
			this.Controls.Add(this.pageText);
		}

		/// <summary>
		/// The designer's saved state of the ActiveX control. Kept, not used: this control has no state to restore.
		/// </summary>
		public AxHost.State OcxState
		{
			get { return ocxState; }
			set { ocxState = value; }
		}

		void ISupportInitialize.BeginInit()
		{
		}

		/// <summary>
		/// As with the ActiveX control, the form it sits on gets its window when the control's
		/// initialization ends, before the form is shown (reading Handle creates it).
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			if (Parent != null && Parent.Handle != IntPtr.Zero)
				CreateHandle();
		}

		public void Navigate(string URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			string text;
			WebClient client = new WebClient();
			try
			{
				text = client.DownloadString(URL);
			}
			catch (Exception e)
			{
				text = URL + "\r\n\r\n" + e.Message;
			}
			finally
			{
				client.Dispose();
			}
			pageText.Text = text;

			if (DocumentComplete != null)
				DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent());
		}
	}
}
