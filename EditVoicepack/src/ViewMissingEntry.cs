/*
 * Loads the display and ATC settings for one aircraft variation from an ini file into fields when
 * constructed, then exposes them as properties. The model and type come from the shared General
 * section, while the other values come from the variation's own fltsim section. The setters change
 * only the in-memory values, and nothing in this class writes them back to the file.
 */
using System;
using System.IO;

namespace EditVoicepack
{
    public class ViewMissingEntry
    {
        /// <summary>
        /// The reader is opened once in the constructor on the path given then, so later changes to
        /// IniFile do not redirect it.
        /// </summary>
        private IniApiWrapper ini;
        private string iniFile;

        private int variation;
        private string atcType = "";
        private string atcModel = "";
        private string title = "";
        private string atcId;
        private string atcAirline;
        private int atcFlightNumber;
        private bool atcHeavy;
        private string uiManufacturer;
        private string uiType;
        private string uiVariation;

        public ViewMissingEntry(string iniFile, int variation)
        {
            this.iniFile = iniFile;
            // The variation must be assigned before any read through Section, because Section
            // builds its name from this field.
            this.variation = variation;

            ini = new IniApiWrapper(iniFile);

            // Model and type come from General rather than the variation section, so every
            // variation of the same file sees the same values.
            atcModel = ini.IniReadValue("General", "ATC_MODEL");
            atcType = ini.IniReadValue("General", "ATC_TYPE");
            // A null title is treated as meaning the variation section is absent, and construction
            // is aborted with an exception.
            title = ini.IniReadValue(Section, "Title");
            if (title == null)
            {
                throw new Exception("This plane is apparently not defined");
            }

            atcId = ini.IniReadValue(Section, "ATC_Id");
            atcAirline = ini.IniReadValue(Section, "ATC_Airline");
            string strFlightNumber = ini.IniReadValue(Section, "ATC_Flight_Number");
            try
            {
                // A missing flight number is marked as -1, which keeps it distinct from the 0 left
                // by an unparsable value.
                if (strFlightNumber == null)
                {
                    atcFlightNumber = -1;
                }
                else
                {
                    atcFlightNumber = Convert.ToInt32(strFlightNumber);
                }
            }
            catch
            {
                // Ignore and continue - use the default of 0.
            }
            string strHeavy = ini.IniReadValue(Section, "ATC_Heavy");
            // Only the exact string "1" sets the flag; null, "0" or any other text leaves it
            // false.
            if (strHeavy == "1")
            {
                atcHeavy = true;
            }
            uiManufacturer = ini.IniReadValue(Section, "ui_manufacturer");
            uiType = ini.IniReadValue(Section, "ui_type");
            uiVariation = ini.IniReadValue(Section, "ui_variation");
        }

        public string Section
        {
            // For example, variation 3 gives the section name "fltsim.3".
            get { return "fltsim." + variation; }
        }

        /// <summary>
        /// Setting this changes AircraftDirectoryName, but it does not reload any values or change
        /// the file the reader uses.
        /// </summary>
        public string IniFile
        {
            get
            {
                return iniFile;
            }
            set
            {
                iniFile = value;
            }
        }
        public string AircraftDirectoryName
        {
            get
            {
                // This gives the name of the folder that holds the ini file, so
                // "C:\Sim\Planes\Alpha\aircraft.cfg" yields "Alpha".
                return Path.GetFileName(Path.GetDirectoryName(iniFile));
            }
        }
        /// <summary>
        /// This is read-only because the section name, and so which values were loaded, depends on
        /// it.
        /// </summary>
        public int Variation
        {
            get
            {
                return variation;
            }
        }
        public string AtcType
        {
            get
            {
                return atcType;
            }
            set
            {
                atcType = value;
            }
        }
        public string AtcModel
        {
            get
            {
                return atcModel;
            }
            set
            {
                atcModel = value;
            }
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string AtcId
        {
            get
            {
                return atcId;
            }
            set
            {
                atcId = value;
            }
        }
        public string AtcAirline
        {
            get
            {
                return atcAirline;
            }
            set
            {
                atcAirline = value;
            }
        }
        public int AtcFlightNumber
        {
            get
            {
                return atcFlightNumber;
            }
            set
            {
                atcFlightNumber = value;
            }
        }
        public bool AtcHeavy
        {
            get
            {
                return atcHeavy;
            }
            set
            {
                atcHeavy = value;
            }
        }
        public string UiManufacturer
        {
            get
            {
                return uiManufacturer;
            }
            set
            {
                uiManufacturer = value;
            }
        }
        public string UiType
        {
            get
            {
                return uiType;
            }
            set
            {
                uiType = value;
            }
        }
        public string UiVariation
        {
            get
            {
                return uiVariation;
            }
            set
            {
                uiVariation = value;
            }
        }
        
    }
}
