/*
 * Defines the about dialog and the in-memory model of a voicepack. An identifier table is read
 * from a binary stream; each identifier holds ordered variations, each variation holds one
 * SoundAndPhrase per voice, and VoiceCollection gives the voice names by index. A SoundAndPhrase
 * either keeps wave bytes in memory or keeps an offset from which GvpHandler reads the RIFF data
 * when asked. ModificationBase is a tree node describing a user change to one identifier and
 * variation, with a phrase and sound segments per voice; it writes itself to XML, and
 * CreateFromXmlNode hands loaded XML to the subclass matching the identifier's first word.
 * SoundSegment marks a sample range, and Clone rescales that range to another voice's recording
 * length.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.Media;
using System.Runtime.InteropServices;

namespace EditVoicepack {
	/// <summary>
	/// Summary description for AboutBox.
	/// </summary>
	public class AboutBox : System.Windows.Forms.Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.LinkLabel linkLabel1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Only builds the designer controls; the dialog has no state of its own.
		/// </summary>
		public AboutBox() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// When disposing is true the call came from Dispose(), so the managed component
			// container is released; from a finalizer only the base cleanup runs.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label1.Location = new System.Drawing.Point(8, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Version 1.0";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label2.Location = new System.Drawing.Point(8, 104);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(336, 24);
			this.label2.TabIndex = 1;
			this.label2.Text = "Copyright © 2002 Jane Doe - All rights reserved.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(336, 48);
			this.label3.TabIndex = 2;
			this.label3.Text = "EditVoicepack";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(64, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(160, 23);
			this.label4.TabIndex = 3;
			this.label4.Text = "Pease send any comments to:";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(208, 72);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(88, 23);
			this.linkLabel1.TabIndex = 4;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "jdoe@mail.example";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// AboutBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 124);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.linkLabel1,
																																	this.label4,
																																	this.label3,
																																	this.label2,
																																	this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AboutBox";
			this.Text = "About EditVoicepack";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Hands a mailto link to the shell, so the user's default mail client opens a new message.
		/// </summary>
		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			System.Diagnostics.Process.Start("mailto:jdoe@mail.example");
		}
	}


	/// <summary>
	/// Keeps two hashtables over the same Identifier objects, one keyed by numeric id and one by
	/// upper-cased text, so lookups by either key are direct and name lookups ignore case.
	/// </summary>
	public class IdentifierCollection : IEnumerable {
		private Hashtable lookupFromId = new Hashtable();
		private Hashtable lookupFromName = new Hashtable();
		/// <summary>
		/// Ids handed out by Add start at 1024; ids read from the file can take any value, and Add
		/// skips those already taken.
		/// </summary>
		private uint nextAvailableId = 1024;

		/// <summary>
		/// Reads numEntries records, each a uint id followed by a zero-terminated string.
		/// Hashtable.Add throws ArgumentException on a repeated id or on text repeated ignoring
		/// case, so such input fails to load.
		/// </summary>
		public IdentifierCollection(BinaryReader br, uint numEntries) {
			while (numEntries-- > 0) {
				Identifier id = new Identifier(br.ReadUInt32(), GvpHandler.ReadZeroTerminatedString(br));
				lookupFromId.Add(id.Id, id);
				lookupFromName.Add(id.Text.ToUpper(), id);
			}			
		}

		/// <summary>
		/// Enumerates the values of the id table, whose order Hashtable does not sort by id.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() {
			return lookupFromId.Values.GetEnumerator();
		}

		/// <summary>
		/// Probes upward from nextAvailableId for a free id. Example: with 1024 and 1025 loaded,
		/// the new identifier gets 1026 and the next search starts at 1027. Text already present,
		/// ignoring case, makes a Hashtable.Add throw.
		/// </summary>
		public Identifier Add(string identifierText) {
			while (this[nextAvailableId] != null) {
				nextAvailableId++;
			}
			Identifier id = new Identifier(nextAvailableId++, identifierText);
			lookupFromId.Add(id.Id, id);
			lookupFromName.Add(id.Text.ToUpper(), id);
			return id;
		}

		/// <summary>
		/// A missing id yields null because the Hashtable indexer returns null for absent keys; Add
		/// relies on this to detect free ids.
		/// </summary>
		public Identifier this[uint id] {
			get {
				return (Identifier)lookupFromId[id];					
			}
		}

		/// <summary>
		/// The key is upper-cased, so "abc" and "ABC" find the same identifier.
		/// </summary>
		public Identifier this[string text] {
			get {
				return (Identifier)lookupFromName[text.ToUpper()];
			}
		}

		/// <summary>
		/// These are the upper-cased keys, not the text as originally spelled.
		/// </summary>
		public ICollection IdentifierTexts {
			get {
				return lookupFromName.Keys;
			}
		}

		public int Count {
			get {
				return lookupFromId.Count;
			}
		}
	}

	/// <summary>
	/// An identifier is also a list of its variations, indexed from 0 in the order they were added.
	/// </summary>
	public class Identifier : CollectionBase {
		private uint id;
		private string text;

		public uint Id {
			get {
				return id;
			}
		}

		public string Text {
			get {
				return text;
			}
		}

		public Identifier(uint id, string text) : base() {
			this.id = id;
			this.text = text;
		}

		public Variation this[int index] {
			get {
				return (Variation)InnerList[index];
			}
			set {
				InnerList[index] = value;
			}
		}

		public void AddVariation(SoundAndPhrase[] soundAndPhraseList) {
			AddVariation((uint)Count, soundAndPhraseList);
		}

		/// <summary>
		/// Variations must arrive as 0, 1, 2 and so on. With two already stored, only variation 2
		/// is accepted and any other number throws FileLoadException.
		/// </summary>
		public void AddVariation(uint variation, SoundAndPhrase[] soundAndPhraseList) {
			if (Count != variation) {
				throw new System.IO.FileLoadException("Parse error in GVP file - the variations were not stored in order");
			}
			InnerList.Add(new Variation(soundAndPhraseList));
		}
	}

	/// <summary>
	/// Holds one SoundAndPhrase per voice, in array order, so the index is the voice index.
	/// </summary>
	public class Variation : CollectionBase {
		public SoundAndPhrase this[int voiceIdx] {
			get {
				return (SoundAndPhrase)InnerList[voiceIdx];
			}
		}

		public Variation(SoundAndPhrase[] soundAndPhraseList) {
			foreach (SoundAndPhrase sp in soundAndPhraseList) {
				InnerList.Add(sp);
			}
		}
	}

	/// <summary>
	/// Audio comes from one of two sources: an offset into the GVP file read through the handler,
	/// or wave bytes held in memory.
	/// </summary>
	public class SoundAndPhrase {
		private string phrase;
		private uint soundOffset;
		private byte[] waveFileData;
		private GvpHandler gvpHandler;

		public SoundAndPhrase(string phrase, uint soundOffset, GvpHandler gvpHandler) {
			this.phrase = phrase;
			this.soundOffset = soundOffset;
			this.gvpHandler = gvpHandler;
			this.waveFileData = null;
		}

		public SoundAndPhrase(string phrase, byte[] waveFileData) {
			this.phrase = phrase;
			this.waveFileData = waveFileData;
			this.soundOffset = 0;
			this.gvpHandler = null;
		}

		public string Phrase {
			get {
				return phrase;
			}
		}

		/// <summary>
		/// In-memory bytes win. Offset 0 means no sound and gives null. Otherwise each access calls
		/// ReadRiffFile again, because the result is not stored.
		/// </summary>
		public byte[] WaveFileData {
			get {
				if (waveFileData != null) {
					return waveFileData;
				}
				else if (soundOffset == 0) {
					return null;
				}
				else {
					return gvpHandler.ReadRiffFile(soundOffset);
				}
			}
		}

		

		/// <summary>
		/// Offset 0 together with in-memory data throws, because that sound has no place in the
		/// file. Offset 0 with no data just returns 0.
		/// </summary>
		public uint SoundOffset {
			get {
				if (soundOffset == 0 && waveFileData != null) {
					throw new Exception("Oops, this wave file isn't on the disk");
				}
				return soundOffset;
			}
		}
	}

	/// <summary>
	/// Names are read as zero-terminated strings in file order, and that position is the voice
	/// index used by Variation and ModificationBase.Voices.
	/// </summary>
	public class VoiceCollection : CollectionBase{
			
		public VoiceCollection(BinaryReader br, uint numEntries) : base() {
			for (int i=0; i<numEntries; i++) {
				InnerList.Add(GvpHandler.ReadZeroTerminatedString(br));
			}
		}

		public string this[int idx] {
			get {
				return (string)InnerList[idx];
			}
		}

		/// <summary>
		/// Resolves a voice name to its index. An exact match, ignoring case and surrounding
		/// spaces, is tried first. Failing that, the first run of digits is matched as a whole
		/// number. Example: "sed oper 2" finds "SED OPER 2" but not "OPER 12". If both passes fail,
		/// ArgumentOutOfRangeException is thrown.
		/// </summary>
		public int this[string name] {
			get {
				name = name.ToLower().Trim();

				// do a simple case insensitive compare first
				for (int i = 0; i < Count; i++) {
					if (this[i].ToLower() == name) {
						return i;
					}
				}			

				// try to match the first number in the string (like SED OPER 2)
				Match m = Regex.Match(name, @"(^|\D)(\d+)(\D|$)");				
				if (m.Success) {
					// The captured group holds only digits, so it can go into the pattern
					// unescaped; digits have no case, so testing the stored names as they stand
					// still works.
					Regex r = new Regex(@"(^|\D)" + m.Result("$2") + @"(\D|$)");					
					for (int i = 0; i < Count; i++) {						
						if (r.IsMatch(this[i])) {
							return i;
						}
					}			
				}

				throw new ArgumentOutOfRangeException("Unknow voice");
			}
		}
	}

	

	/// <summary>
	/// Tree node for one user modification of an identifier and variation, holding per-voice data
	/// and able to write itself as XML.
	/// </summary>
	public class ModificationBase : MyTreeNode {
		private ModificationTypes modificationType;
		private string author = "";
		private string comment = "";
		public string phraseId;
		private string phraseIdPrefex;
		public uint phraseVariation;
		private Guid guid;
		private bool useVariation;
		private bool enabled;			
		private VoicePhraseAndSoundSegments[] voices = null;		
		/// <summary>
		/// A single editor control serves every modification; UserControl rebinds it to the node it
		/// is asked for, so it shows one modification at a time.
		/// </summary>
		private static ModificationBaseControl modificationBaseControl = new ModificationBaseControl(); // use a static instance for all modifications
		
		
		public ModificationTypes ModificationType {
			get {				
				return modificationType;
			}
		}

		public string Author {
			get {
				return author;
			}
			set {
				author = value;
			}
		}

		public string Comment{
			get {
				return comment;
			}
			set {
				comment = value;
			}
		}

		override public string TreeNodeComment {
			get {
				return Comment;
			}
		}

		

		/// <summary>
		/// Trims the value and refreshes the node's displayed text, as do the PhraseVariation and
		/// UseVariation setters.
		/// </summary>
		public string PhraseId {
			get {
				return phraseId;
			}
			set {
				phraseId = value.Trim();
				
				Text = GetDisplayText(); // show a friendlier string to the user
			}
		}


		public string phraseIdPrefix {
			get {
				return phraseIdPrefex;
			}
		}

		/// <summary>
		/// Joins prefix and id with a space, then trims and upper-cases. Example: prefix "AIRLINE"
		/// and id "Foo" give "AIRLINE FOO"; an empty prefix gives "FOO". CreateFromXmlNode splits
		/// this form on spaces to choose the subclass.
		/// </summary>
		public string FullPhraseId {
			get {				
				return (phraseIdPrefex + " " + phraseId).Trim().ToUpper();
			}
		}


		public uint PhraseVariation {
			get {
				return phraseVariation;
			}
			set {
				phraseVariation = value;

				Text = GetDisplayText(); // show a friendlier string to the user
			}
		}

		

		private string GetDisplayText() {				
			return GetDisplayText(PhraseId, PhraseVariation, UseVariation);			
		}


		/// <summary>
		/// Static so the constructor can compute the node text before the base call. Example:
		/// "FOO", 3, true gives "FOO (3)"; with useVariation false it gives "FOO".
		/// </summary>
		private static string GetDisplayText(string phraseId, uint variation, bool useVariation) {
			if (useVariation) {
				return String.Format("{0} ({1})", phraseId, variation);
			}
			else {
				return phraseId;
			}
		}

		public Guid Guid {
			get {
				return guid;
			}
		}

		/// <summary>
		/// Fields are assigned directly rather than through the setters, since the base call
		/// already received the display text. Each new modification is enabled, gets a fresh Guid
		/// and marks the main form dirty.
		/// </summary>
		public ModificationBase(ModificationTypes modificationType, string phraseIdPrefix, string phraseId, uint variation, bool useVariation) : base(GetDisplayText(phraseId, variation, useVariation)) {
			this.modificationType = modificationType;
			this.phraseId = phraseId;
			this.phraseVariation = variation;
			this.phraseIdPrefex = phraseIdPrefix;
			this.useVariation = useVariation;
			this.enabled = true;
			guid = Guid.NewGuid();
			MainForm.IsDirty = true;
		}

		

		public bool UseVariation {
			get {
				return useVariation;
			}
			set {
				useVariation = value;
				Text = GetDisplayText(); // show a friendlier string to the user
			}
		}


		public bool Enabled {
			get {return enabled;}
			set 
			{
				enabled = value;
			}
		}

		public override Control UserControl {
			get {				
				modificationBaseControl.ModificationBase = this;
				return modificationBaseControl;
			}
		}

		

		/// <summary>
		/// On first access, creates one empty entry per voice of the loaded GVP; the array length
		/// then stays fixed, so MainForm.GvpHandler must be loaded before this is first read.
		/// </summary>
		public VoicePhraseAndSoundSegments[] Voices {
			get {
				if(voices == null) {					
					voices = new VoicePhraseAndSoundSegments[MainForm.GvpHandler.VoiceCollection.Count];
					for (int i = 0; i < voices.Length; i++) {
						voices[i] = new VoicePhraseAndSoundSegments("", new SoundSegment[]{});
					}
				}
				return voices;
			}
		}

		/// <summary>
		/// Attribute names are lower-cased and values come from ToString, so booleans are written
		/// as "True" or "False".
		/// </summary>
		private void CreateXmlAttribute(XmlDocument xmlDoc, XmlElement xmlElement, string attribute, object val) {			
			xmlElement.Attributes.Append(xmlDoc.CreateAttribute(attribute.ToLower())).Value = val.ToString();
		}

		private void AppendSimpleXmlElement(XmlDocument xmlDoc, XmlElement xmlElement, string elementName, object val) {
			xmlElement.AppendChild(xmlDoc.CreateElement(elementName.ToLower())).InnerText = val.ToString();
		}
		
		/// <summary>
		/// Writes the custom_modification element with one voice element per entry in index order,
		/// named from VoiceCollection at the same index. A sound_segments child appears only for
		/// voices that have segments.
		/// </summary>
		public XmlElement GetXMLElement(XmlDocument xmlDoc) {
			XmlElement identifierNode = xmlDoc.CreateElement("custom_modification");
			CreateXmlAttribute(xmlDoc, identifierNode, "id", Guid);
			CreateXmlAttribute(xmlDoc, identifierNode, "enabled", Enabled);			
			CreateXmlAttribute(xmlDoc, identifierNode, "identifier", FullPhraseId);			
			CreateXmlAttribute(xmlDoc, identifierNode, "use_variation", UseVariation);			
			CreateXmlAttribute(xmlDoc, identifierNode, "variation", PhraseVariation);

			AppendSimpleXmlElement(xmlDoc, identifierNode, "author", Author);
			AppendSimpleXmlElement(xmlDoc, identifierNode, "comment", Comment);

			XmlElement voicesNode = (XmlElement)identifierNode.AppendChild(xmlDoc.CreateElement("voices"));
			for (int i = 0; i < Voices.Length; i++) {
				VoicePhraseAndSoundSegments sss = Voices[i];
				XmlElement voiceNode = (XmlElement)voicesNode.AppendChild(xmlDoc.CreateElement("voice"));
				CreateXmlAttribute(xmlDoc, voiceNode, "name", MainForm.GvpHandler.VoiceCollection[i]);
				CreateXmlAttribute(xmlDoc, voiceNode, "phrase", sss.Phrase);
				if (sss.Count > 0) {					
					XmlElement soundSegmentsNode = (XmlElement)voiceNode.AppendChild(xmlDoc.CreateElement("sound_segments"));
					foreach (SoundSegment ss in sss) {
						XmlElement soundSegmentNode = (XmlElement)soundSegmentsNode.AppendChild(xmlDoc.CreateElement("sound_segment"));
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "identifier", ss.Identifier);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "start_sample", ss.StartSample);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "end_sample", ss.EndSample);
						CreateXmlAttribute(xmlDoc, soundSegmentNode, "variation", ss.Variation);
					}
				}
			}
			return identifierNode;
		}



		static private string GetXmlAttribute(XmlNode node, string attribute) {
			return GetXmlAttribute(node, attribute, null);
		}

		/// <summary>
		/// Returns defaultValue when the attribute is absent; the two-argument overload uses null.
		/// </summary>
		static private string GetXmlAttribute(XmlNode node, string attribute, string defaultValue) {
			XmlNode attributeNode = node.Attributes.GetNamedItem(attribute);
			if (attributeNode == null) {
				return defaultValue;
			}
			else {
				return attributeNode.Value;
			}
		}		

		/// <summary>
		/// Chooses the subclass and the static parent tree node from the identifier's first word;
		/// identifiers with any other first word add nothing.
		/// </summary>
		static public void CreateFromXmlNode(XmlNode xmlNode) {			
			string formattedIdentifier = GetXmlAttribute(xmlNode, "identifier");			
			switch (formattedIdentifier.Split(' ')[0]) { // switch on identifier file
				case "AIRLINE":
					CustomAirlines.TreeNode.Nodes.Add(new ModificationAirline(xmlNode));
					break;

				case "AGENT_NAME":
					CustomAirportsAgent.TreeNode.Nodes.Add(new ModificationAgentName(xmlNode));
					break;

				case "AIRPORT":
					CustomAirportsIcao.TreeNode.Nodes.Add(new ModificationAirportIcao(xmlNode));					
					break;

				case "AC_NAME":
					CustomAircraftManufacturers.TreeNode.Nodes.Add(new ModificationAircraftManufacturer(xmlNode));
					break;

				case "AC_TYPE":
					CustomAircraftModels.TreeNode.Nodes.Add(new ModificationAircraftModel(xmlNode));
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Returns the first direct child whose name matches exactly and case-sensitively, or null
		/// when none does.
		/// </summary>
		static private XmlNode GetNamedChildNode(XmlNode node, string name) {
			foreach (XmlNode n in node.ChildNodes) {
				if (n.Name == name) {
					return n;
				}
			}
			return null;
		}

		public override void PopulateContextMenu(ContextMenu menu) {
			menu.MenuItems.Add("Export...", new EventHandler(OnExport));
			menu.MenuItems.Add("Delete", new EventHandler(OnDelete));
		}

		/// <summary>
		/// Parent and TreeView are read before Remove, because a detached TreeNode no longer
		/// reports them; the selection then moves to the parent.
		/// </summary>
		private void OnDelete(object sender, EventArgs e) {
			// if the parent node is a static node, we don't want to loose it				
			TreeNode parent = Parent;
			TreeView view = TreeView;
			view.SelectedNode = this;
			Remove();
			view.SelectedNode = parent;			
		}

		/// <summary>
		/// Wraps this single modification in a custom_voicepack_modifications root; cancelling the
		/// dialog writes nothing.
		/// </summary>
		private void OnExport(object sender, EventArgs e) {
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Voicepack Modifications (*.vcpmod)|*.vcpmod|All files (*.*)|*.*";
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {			
				XmlDocument xmlDoc = new XmlDocument();
				XmlElement customerVoicepackModifications = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("custom_voicepack_modifications"));				
				customerVoicepackModifications.AppendChild(GetXMLElement(xmlDoc));
				xmlDoc.Save(saveFileDialog.FileName);
			}
		}
	}


	/// <summary>
	/// One voice's phrase text plus its ordered sound segments.
	/// </summary>
	public class VoicePhraseAndSoundSegments : CollectionBase {
		private string phrase;

		public string Phrase {
			get {return phrase;}
			set {phrase = value;}
		}


		public VoicePhraseAndSoundSegments(string phrase, SoundSegment[] soundSegments) : base() {
			this.phrase = phrase;
			InnerList.AddRange(soundSegments);			
		}

		public void Add(SoundSegment soundSegment) {
			InnerList.Add(soundSegment);			
		}

		public SoundSegment this[int index] {
			get {
				return (SoundSegment) InnerList[index];
			}
		}
	}


	public class SoundSegment {

		private string identifier;
		private int variation;
		private int voice;
		private uint startSample;
		private uint endSample;


		/// <summary>
		/// Only the variation is range-checked, to 0 through 15; voice and sample bounds are
		/// accepted as given.
		/// </summary>
		public SoundSegment(string identifierText, int variation, int voice, uint startSample, uint endSample) {
			if (variation < 0 || variation > 15) {
				throw new ArgumentOutOfRangeException("Variation should be between 0 and 15.");
			}
			this.identifier = identifierText;
			this.variation = variation;
			this.voice = voice;
			this.startSample = startSample;
			this.endSample = endSample;
		}

		/// <summary>
		/// Looks up the identifier by its text in the loaded collection on every access; unknown
		/// text passes a null Identifier on.
		/// </summary>
		public FlatSoundItem FlatSoundItem {
			get {
				return new FlatSoundItem(MainForm.GvpHandler.IdentifierCollection[identifier], variation);
			}
		}


		public uint StartSample {
			get {return startSample;}
		}

		public uint EndSample {
			get {return endSample;}
		}

		public string Identifier {
			get {return identifier;}
		}

		public int Variation {
			get {return variation;}
		}

		

		public SoundSegment Clone(int newVoice) {
			SoundSegment newObj = new SoundSegment(identifier, variation, newVoice, startSample, endSample);

			// targetWave holds the target voice's recording (newVoice) and sourceWave holds this
			// segment's own voice, so the scale factor is target length over source length.
			WaveFile targetWave = new WaveFile(FlatSoundItem.GetWaveData(newVoice));
			WaveFile sourceWave = new WaveFile(this.FlatSoundItem.GetWaveData(voice));

			// The end is treated as exclusive while scaling, then made inclusive again. Example:
			// target 2000 samples, source 1000, range 100 to 199 gives end 2000*200/1000-1 = 399
			// and start 2000*100/1000 = 200. The ulong cast keeps the product from overflowing 32
			// bits.
			newObj.endSample = (uint)((ulong)targetWave.SampleLength * (endSample + 1) / sourceWave.SampleLength) - 1;			
			newObj.startSample = (uint)((ulong)targetWave.SampleLength * startSample / sourceWave.SampleLength);

			// sanity check, if off the end of the sample - off with the head
			if (newObj.endSample > targetWave.SampleLength - 1) {
				newObj.endSample = targetWave.SampleLength - 1;
			}
			
			// After clamping, the start may lie past the end; pulling it back keeps the range from
			// being inverted.
			if (newObj.startSample > newObj.EndSample) {
				newObj.startSample = newObj.EndSample;
			}
			
			return newObj;
		}
	}
}
