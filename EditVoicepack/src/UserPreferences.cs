/*
 * Holds the editor's per-user settings and stores them as XML under the user's local application
 * data folder. Deserialize builds an instance from that file, or returns defaults when the file
 * can't be opened. Serialize writes the current values back to the same static path. The element
 * names set by the attributes must stay the same for earlier saved files to load.
 */
namespace EditVoicepack
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot("editvoicepack_userpreferences", Namespace="http://voicepack-tools.example/FlightSimulator/EditVoicepack/UserPreferences")]
    public class UserPreferences
    {
        [XmlElement("checkforupdatesonstartup")]
        public bool CheckForUpdatesOnStartup = true;
        [XmlElement("maximized")]
        public bool Maximized = false;
        /// <summary>
        /// XmlSerializer leaves a field at its initializer value when its element is missing, so a
        /// size absent from the file stays -1.
        /// </summary>
        [XmlElement("mainformwidth")]
        public int MainFormWidth = -1;
        [XmlElement("mainformheight")]
        public int MainFormHeight = -1;
        [XmlElement("maintreewidth")]
        public int MainTreeWidth = -1;
        [XmlElement("defaultlist_colwidth1")]
        public int DefaultListColWidth1 = -1;
        [XmlElement("defaultlist_colwidth2")]
        public int DefaultListColWidth2 = -1;
        [XmlElement("modificationcontrol_voicelistwidth")]
        public int ModificationControlVoiceListWidth = -1;
        [XmlElement("modificationcontrol_soundandphrasewidth")]
        public int ModificationControlSoundAndPhraseWidth = -1;
        [XmlElement("soundselectioncontrol_filter")]
        public string SoundSelectionControlFilter = "";
        [XmlElement("soundselectioncontrol_colwidth1")]
        public int SoundSelectionControlColWidth1 = -1;
        [XmlElement("soundselectioncontrol_colwidth2")]
        public int SoundSelectionControlColWidth2 = -1;
        [XmlElement("uploadname")]
        public string UploadName = "";
        [XmlElement("uploademail")]
        public string UploadEmail = "";
        [XmlElement("updatewebdisplaystring")]
        public string UpdateWebDisplayString = "";

        private static string path = (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EditVoicepack\\UserPreferences.xml");

        public static UserPreferences Deserialize()
        {
            UserPreferences userPreferences;
            XmlSerializer serializer = new XmlSerializer(typeof(UserPreferences));
            TextReader reader = null;

            try
			{
				reader = new StreamReader(path);
				userPreferences = (UserPreferences) serializer.Deserialize(reader);
			}
			catch (IOException io) {
				// On the first run, a missing file or folder throws FileNotFoundException or
				// DirectoryNotFoundException, both of which are IOExceptions, so field defaults
				// apply.
				userPreferences = new UserPreferences();
			} finally {
				// reader is still null if the StreamReader constructor threw, and this check
				// guards that case.
				if (null != reader)
					reader.Close();
			}
			return userPreferences;
        }

        public void Serialize()
        {
			try
			{
				// StreamWriter throws when the folder doesn't exist, so the folder is created
				// before the first save.
				DirectoryInfo directory = new FileInfo(path).Directory;
				if (!directory.Exists)
					directory.Create();

				XmlSerializer serializer = new XmlSerializer(typeof(UserPreferences));
				// StreamWriter overwrites any existing file, so every save rewrites the whole
				// document.
				TextWriter writer = new StreamWriter(path);
				try
				{
					serializer.Serialize(writer, this);
				}
				finally
				{
					writer.Close();
				}
			} catch (IOException io) {
			}
        }
    }

}
