/*
 * A context-menu item that records a source voice name, copy options for phrase and sound
 * segments, and a list of target voice names. AddTarget skips the source voice.
 */
namespace EditVoicepack
{
	using System;
    using System.Collections;
    using System.Windows.Forms;


    class MenuItemVoiceCopy : MenuItem
	{
		bool copyPhrase = false;
		bool copySoundSegments = false;
		string sourceVoiceName = null;
        ArrayList targets = new ArrayList();

		public bool CopyPhrase
		{
			get { return copyPhrase; }
			set { copyPhrase = value; }
		}

		public bool CopySoundSegments
		{
			get { return copySoundSegments; }
			set { copySoundSegments = value; }
		}

		public string SourceVoiceName
		{
			get { return sourceVoiceName; }
			set { sourceVoiceName = value; }
		}

		public MenuItemVoiceCopy(string sourceVoiceName, string caption):
			this(sourceVoiceName, caption, null)
		{
		}

		public MenuItemVoiceCopy(string sourceVoiceName, string caption, EventHandler onClick) : base(caption, onClick)
		{
			this.sourceVoiceName = sourceVoiceName;
		}

		/// <summary>
		/// Only an exact string match with the source name is skipped, so duplicates and case
		/// variants are kept.
		/// </summary>
		public void AddTarget(string voiceName)
		{
			if (voiceName != sourceVoiceName)
			{
				targets.Add(voiceName);
			}
		}

		public string[] TargetVoiceNames
		{
			get
			{
				return (string[])targets.ToArray(typeof(string));
			}
		}
	}
}
