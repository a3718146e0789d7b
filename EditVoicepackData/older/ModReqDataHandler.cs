/*
 * Stores user-submitted modification requests in one XML file and moves them through review.
 * ModReqDataHandler is a lazily loaded shared instance: Initialize reads the file, NewRequest and
 * UpdateStates change the in-memory Requests list and then call Serialize to rewrite the file, and
 * GetDataView builds a display table per state that stays cached until the next write. Every read
 * and write of the shared list takes the same lock on the ModReqDataHandler type. Reviewer
 * decisions arrive as ReviewUpdateRequestFeedbacks and are matched to pending requests by
 * identifier. Each decision on a request that has an email address is mailed by SendMail on a
 * background thread.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using System.Web.Mail;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack {
    /// <summary>
    /// XmlEnum makes the XML hold the lowercase words, so a stored "update" reads back as
    /// Types.Update.
    /// </summary>
    public enum Types {
        [System.Xml.Serialization.XmlEnum("new")]
        New = 0,

        [System.Xml.Serialization.XmlEnum("update")]
        Update = 1,

        [System.Xml.Serialization.XmlEnum("delete")]
        Delete = 2
    }

    /// <summary>
    /// Every Request starts as Pending. UpdateStates moves it to the state given in the matching
    /// feedback.
    /// </summary>
    public enum States {
        [System.Xml.Serialization.XmlEnum("pending")]
        Pending = 0,

        [System.Xml.Serialization.XmlEnum("approved")]
        Approved = 1,

        [System.Xml.Serialization.XmlEnum("rejected")]
        Rejected = 2
    }

    [XmlTypeAttribute(TypeName="modificationrequests", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
    [XmlRootAttribute(Namespace="html://voicepack.example/FlightSimulator/EditVoicepack", IsNullable=false)]

    public class ModReqDataHandler {
        /// <summary>
        /// The live file; Serialize keeps the previous contents beside it with ".old" appended.
        /// </summary>
        private static string dataPath = @"C:\Inetpub\WriteableDataForWWW\FlightSimulator\EditVoicepack\ModReqData.xml";
        private static ModReqDataHandler modReqDataHandler = null;

        public ModReqDataHandler() {
        }

        /// <summary>
        /// The number of pending requests at which CanUpload starts refusing further uploads.
        /// </summary>
        const int maxPending = 50;

        /// <summary>
        /// Creates the shared instance on first call only, under the type lock, so concurrent first
        /// callers still get one object. Later calls return it without touching the file, so edits
        /// to the file made outside this class are not seen until the process restarts.
        /// </summary>
        public static ModReqDataHandler Initialize() {
            lock (typeof(ModReqDataHandler)) {
                if (modReqDataHandler == null) {
                    FileInfo file = new FileInfo(dataPath);
                    if (file.Exists) {
                        // Deserialization runs the public constructor and fills the list through
                        // the read-only Requests property.
                        XmlSerializer serialize = new XmlSerializer(typeof(ModReqDataHandler));

                        Stream f = file.OpenRead();
                        try {
                            modReqDataHandler = (ModReqDataHandler)serialize.Deserialize(f);
                        }
                        finally {
                            f.Close();
                        }
                    }
                    else {
                        // With no file yet, start with an empty list; the file is first written by
                        // the next Serialize.
                        modReqDataHandler = new ModReqDataHandler();
                    }
                }
            }

            return modReqDataHandler;
        }

        /// <summary>
        /// Runs under the type lock, which C# lets the same thread take again, so NewRequest and
        /// UpdateStates can call this while already holding it. The previous file is first renamed
        /// to ".old", replacing any older backup, and only then is the new file written.
        /// </summary>
        internal void Serialize() {
            lock (typeof(ModReqDataHandler)) {
                XmlSerializer serialize = new XmlSerializer(typeof(ModReqDataHandler));

                FileInfo oldFile = new FileInfo(dataPath + ".old");
                if (oldFile.Exists) {
                    oldFile.Delete();
                }

                FileInfo file = new FileInfo(dataPath);
                if (file.Exists) {
                    file.MoveTo(oldFile.FullName);
                }

                // Serializes with the "evp" prefix bound to the namespace, then loads the result
                // into an XmlDocument, which writes it to the data path.
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("evp", "html://voicepack.example/FlightSimulator/EditVoicepack");
                serialize.Serialize(memoryStream, this, ns);
                memoryStream.Seek(0, SeekOrigin.Begin);

                XmlDocument xml = new XmlDocument();
                xml.Load(memoryStream);
                memoryStream.Close();
                xml.Save(dataPath);

                // Any change to the list may change what each state's table shows, so all cached
                // views are dropped and rebuilt on demand.
                dataViews.Clear();
            }
        }

        /// <summary>
        /// The type string is parsed into Types by the Request constructor; a value that names no
        /// member throws before anything is added or saved. The returned text is shown to the
        /// uploader.
        /// </summary>
        public string NewRequest(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification) {
            lock (typeof(ModReqDataHandler)) {
                requests.Add(new Request(type, comment, name, email, evpVersion, gvpFilename, gvpFileLength, modification));
                Serialize();
            }

            return "The upload is complete.";
        }

        /// <summary>
        /// Returns an empty string when the upload may go ahead, otherwise the reason it may not.
        /// Only pending requests count. A pending request for the same identifier is refused
        /// regardless of the total.
        /// </summary>
        public string CanUpload(string identifier) {
            string result = "";
            int count = 0;

            lock (typeof(ModReqDataHandler)) {
                foreach (Request r in requests) {
                    if (r.State == EditVoicepack.States.Pending) {
                        if (identifier == r.Modification.Identifier) {
                            result = "The server already contains a request for adding or changing a modification with the same Identifier. Please wait until it has been processed before requesting further modifications.";
                            break;
                        }

                        // Example: with 49 other pending requests, count reaches 49 and the upload
                        // is allowed. Once 50 are pending, the 50th pushes count to 50 and the
                        // upload is refused.
                        if (++count >= maxPending) {
                            result = "The server contains too many pending modification requests. Please wait until they have been processed before uploading your request.";
                            break;
                        }
                    }
                }
            }

            return result;
        }

        [XmlElement("requests", typeof(Request))]
        public Requests Requests {
            get {
                return requests;
            }
        }

        /// <summary>
        /// Maps each States value to the DataView built for it. Read and filled in GetDataView, and
        /// emptied in Serialize.
        /// </summary>
        private ListDictionary dataViews = new ListDictionary();
        private Requests requests = new Requests();

        /// <summary>
        /// Returns the cached view for the state if there is one. Otherwise it builds a table of
        /// the requests in that state and caches it. Callers share the cached DataView object.
        /// </summary>
        public System.Data.DataView GetDataView(States state) {
            DataView dataView;
            lock (typeof(ModReqDataHandler)) {
                // Check that we don't have a filtered view already in our cache.
                dataView = dataViews[state] as DataView;

                if (dataView == null) {
                    // Create a filtered copy
                    DataTable dataTable = new DataTable("RequestsOverview");
                    dataTable.Columns.Add(new DataColumn("ID", System.Type.GetType("System.Int32")));
                    dataTable.Columns.Add(new DataColumn("Request", System.Type.GetType("System.String")));
                    dataTable.Columns.Add(new DataColumn("Type", System.Type.GetType("System.String")));
                    dataTable.Columns.Add(new DataColumn("Identifier", System.Type.GetType("System.String")));
                    dataTable.Columns.Add(new DataColumn("Uploaded (UTC)", System.Type.GetType("System.String")));
                    dataTable.Columns.Add(new DataColumn("By", System.Type.GetType("System.String")));

                    // Rows are added in list order, so they come out in upload order.
                    for (int i = 0; i < Requests.Count; ++i) {
                        Request r = requests[i];
                        if (r.State == state) {
                            string modType = "Unknown";

                            // Only these five identifier types get a readable label; any other
                            // value, including null, shows as "Unknown".
                            string t = r.Modification.IdentifierType;
                            if (t == "AIRLINE") modType = "Callsign";
                            if (t == "AGENT_NAME") modType = "Airport Agent";
                            if (t == "AGENT_ICAO") modType = "Airport (ICAO)";
                            if (t == "ATC_NAME") modType = "Airport (Manufacturer)";
                            if (t == "AC_MODEL") modType = "Aircraft (Model)";

                            DataRow dataRow = dataTable.NewRow();
                            // The ID is the 1-based position in the whole list, not in this
                            // filtered table. For example, if the third request is the only
                            // pending one, its row still has ID 3.
                            dataRow[0] = i+1;
                            dataRow[1] = r.Type.ToString();
                            dataRow[2] = modType;
                            dataRow[3] = r.Modification.IdentifierName;
                            // Only the date is shown, although the column header says UTC and the
                            // stored time includes hours and seconds.
                            dataRow[4] = r.UploadTime.ToString("yyyy-MM-dd");
                            dataRow[5] = r.Name;
                            dataTable.Rows.Add(dataRow);
                        }
                    }

                    dataView = new DataView(dataTable);

                    // and cache it for next time
                    dataViews.Add(state, dataView);
                }
            }

            return dataView;
        }

        /// <summary>
        /// Builds a separate handler holding only the pending requests. These are the same Request
        /// objects as in the shared list, so changes to them show in both.
        /// </summary>
        public ModReqDataHandler GetPending() {
            ModReqDataHandler modReqDataHandler = new ModReqDataHandler();

            lock (typeof(ModReqDataHandler)) {
                foreach (Request r in requests) {
                    if (r.State == EditVoicepack.States.Pending) {
                        modReqDataHandler.Requests.Add(r);
                    }
                }
            }

            return modReqDataHandler;
        }

        /// <summary>
        /// For each feedback, only the first pending request with the same identifier is updated; a
        /// feedback that matches none changes nothing. A request already decided is skipped, so a
        /// repeated feedback cannot change it twice.
        /// </summary>
        public void UpdateStates(ReviewUpdateRequestFeedbacks feedbacks) {
            lock (typeof(ModReqDataHandler)) {
                foreach (ReviewUpdateRequestFeedback f in feedbacks.list) {
                    foreach (Request r in requests) {
                        if ((r.State == EditVoicepack.States.Pending) && (r.Modification.Identifier == f.identifier)) {
                            r.State = f.state;
                            r.ReviewerName = f.reviewer;
                            r.StateChangeComment = f.comment;
                            r.StateChangeTime = DateTime.UtcNow;

                            // Mail goes out before the file is saved; the send runs on its own
                            // thread and does not delay the loop.
                            SendMail.Send(r);

                            break;
                        }
                    }
                }

                // Saves once after all feedbacks, even if none matched.
                Serialize();
            }
        }
    }

    [XmlTypeAttribute("request")]
    public class Request {
        [XmlAttribute("type")]
        public Types Type;

        [XmlAttribute("state")]
        public States State = EditVoicepack.States.Pending;

        [XmlElement("name")]
        public string Name = "";

        [XmlElement("email")]
        public string Email = "";

        [XmlElement("evpversion")]
        public string EvpVersion = "";

        [XmlElement("gvpfilename")]
        public string GvpFilename = "";

        [XmlElement("gvpfilelength")]
        public uint GvpFileLength = 0;

        [XmlElement("comment")]
        public string Comment = "";

        [XmlIgnore()]
        public DateTime UploadTime = DateTime.UtcNow;

        [XmlElement("statechangecomment")]
        public string StateChangeComment = "";

        [XmlElement("reviewername")]
        public string ReviewerName = "";

        /// <summary>
        /// MinValue means "not yet decided". StateChangeTimeText writes it as year 1.
        /// </summary>
        private DateTime stateChangeTime = DateTime.MinValue;

        [XmlElement("modification")]
        public Modification Modification = null;

        public Request() {
        }

        /// <summary>
        /// Used when a new upload arrives. Parsing ignores case, so "new", "New" and "NEW" all give
        /// Types.New; a string that names no member makes Enum.Parse throw.
        /// </summary>
        internal Request(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification) {
            Type = (Types)Enum.Parse(System.Type.GetType("EditVoicepack.Types"), type, true);
            Comment = comment;
            Name = name;
            Email = email;
            EvpVersion = evpVersion;
            GvpFilename = gvpFilename;
            GvpFileLength = gvpFileLength;
            Modification = modification;
        }

        /// <summary>
        /// Writes the time as UTC with the literal "T" and "Z" that the format string copies
        /// through, such as "2010-03-04T05:06:07Z" for that UTC instant. The setter parses it back
        /// to a UTC DateTime.
        /// </summary>
        [XmlElement("uploadtime")]
        public string UploadTimeText {
            get {
                return UploadTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            set {
                UploadTime = Convert.ToDateTime(value).ToUniversalTime();
            }
        }

        [XmlIgnore()]
        public DateTime StateChangeTime {
            get {
                return stateChangeTime;
            }

            set {
                stateChangeTime = value;
            }
        }

        [XmlElement("statechangetime")]
        public string StateChangeTimeText {
            get {
                return StateChangeTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            set {
                // Read as UTC straight away: through local time, the minimum value falls below the
                // range where the time zone is behind UTC.
                stateChangeTime = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
            }
        }
    }

    /// <summary>
    /// A typed wrapper over an ArrayList that XmlSerializer can fill through Add and walk through
    /// GetEnumerator and the indexer.
    /// </summary>
    public class Requests : IEnumerable {
        private ArrayList list = new ArrayList();

        public Requests() {
        }

        public IEnumerator GetEnumerator() {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Accepts only Request objects; anything else throws instead of being stored.
        /// </summary>
        public void Add(object o) {
            if (!(o is Request)) {
                throw new Exception("Someone trying to stuff something strange into this list");
            }

            Add((Request)o);
        }

        public void Add(Request request) {
            list.Add(request);
        }

        public int Count {
            get {
                return list.Count;
            }
        }

        public Request this[int index] {
            get {
                return (Request)list[index];
            }
        }
    }

    /// <summary>
    /// The list of reviewer decisions read by UpdateStates; it is kept in its own XML file inside a
    /// directory given by the caller.
    /// </summary>
    [XmlRoot("updaterequestfeedback", Namespace="http://voicepack.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback")]
    public class ReviewUpdateRequestFeedbacks {
        [XmlElement(Type = typeof(ReviewUpdateRequestFeedback))]
        public ArrayList list;

        // The only instance of this class.
        static ReviewUpdateRequestFeedbacks singleton;

        static public string Filename {
            get {
                return @"\UpdateRequestFeedback.xml";
            }
        }

        public ReviewUpdateRequestFeedbacks() {
            list = new ArrayList();
        }

        /// <summary>
        /// Loads the file on the first call only and returns the same object afterwards, whatever
        /// directory later calls pass. Any failure while opening or reading the file gives an empty
        /// list instead of an exception.
        /// </summary>
        static public ReviewUpdateRequestFeedbacks Deserialize(string directory) {
            if (singleton == null) {
                try {
                    // Open file for reading
                    XmlSerializer serializer = new XmlSerializer(typeof(ReviewUpdateRequestFeedbacks));
                    TextReader reader = new StreamReader(directory + @"\" + Filename);
                    try {
                        // Deserialize a object
                        singleton = (ReviewUpdateRequestFeedbacks)serializer.Deserialize(reader);
                    }
                    finally {
                        // Close the file
                        reader.Close();
                    }
                }
                catch {
                    // File not found or something?
                    singleton = new ReviewUpdateRequestFeedbacks();
                }
            }

            return singleton;
        }

        /// <summary>
        /// Overwrites the file in the given directory with the current list. The writer is closed
        /// only when serialization succeeds.
        /// </summary>
        public void Serialize(string directory) {
            // Create serializer
            XmlSerializer serializer = new XmlSerializer(typeof(ReviewUpdateRequestFeedbacks));
            // Open file for writing
            TextWriter writer = new StreamWriter(directory + @"\" + Filename);
            // Serialize object
            serializer.Serialize(writer, this);
            // Close the file
            writer.Close();
        }

        /// <summary>
        /// Records one decision with a fixed reviewer name. It is not checked against existing
        /// entries; Contains can be used to test for one first.
        /// </summary>
        public void Add(States state, String identifier, String comment) {
            ReviewUpdateRequestFeedback r = new ReviewUpdateRequestFeedback();
            r.state = state;
            r.identifier = identifier;
            r.comment = comment;
            r.reviewer = "Erik Vandermolen";

            list.Add(r);
        }

        /// <summary>
        /// Compares identifiers exactly, case included.
        /// </summary>
        public bool Contains(string identifier) {
            foreach (ReviewUpdateRequestFeedback r in list) {
                if (r.identifier == identifier) {
                    return true;
                }
            }

            return false;
        }
    }

    [XmlTypeAttribute(TypeName="reviewresult", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback")]
    public class ReviewUpdateRequestFeedback {
        public States state;
        public string identifier;
        public string comment;
        public string reviewer;
    }

    /// <summary>
    /// Each mail gets its own instance and thread; the only way to create one is Send.
    /// </summary>
    public class SendMail {
        private Request r;

        private SendMail(Request r) {
            this.r = r;

            // A below-normal priority thread sends the mail, so the caller returns before the SMTP
            // exchange.
            System.Threading.Thread l_newThread = new System.Threading.Thread(new System.Threading.ThreadStart(DoSend));
            l_newThread.Name = "SendMail";
            l_newThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            l_newThread.Start();
        }

        private void DoSend() {
            MailMessage message = new MailMessage();
        
            message.From = "reviewer@voicepack.example";
            message.To = r.Email;
            // Example subject for an approved request with identifier X: "EditVoicepack
            // Modification Request - Approved: X".
            message.Subject = string.Format("EditVoicepack Modification Request - {0}: {1}", r.State.ToString(), r.Modification.Identifier);
            StringBuilder b = new StringBuilder();
            b.AppendFormat("{0},\r\n\r\n", r.Name);
            b.AppendFormat("Your EditVoicepack modification request for '{0}' has been {1} by {2}.\r\n\r\n", r.Modification.Identifier, r.State.ToString().ToLower(), r.ReviewerName);
            // Send never creates a mail for Pending, so this else branch covers only rejected
            // requests.
            if (r.State == States.Approved) {
                b.Append("EditVoicepack users around the world are already now receiving updated modifications based on your request. ");
                b.Append("Thank you for helping to improve EditVoicepack for all users.\r\n\r\n");
            }
            else {
                b.Append("Even though this request was rejected, your effort to improve the quality of EditVoicepack for all users is appriciated.\r\n\r\n");
            }
            if (r.StateChangeComment != "") {
                b.Append("Reviewer comment:\r\n");
                b.Append(r.StateChangeComment);
                b.Append("\r\n\r\n");
            }
            b.Append("Please visit http://voicepack.example/FlightSimulator/EditVoicepack to see the status of this or other requests.\r\n\r\n");
            b.Append("Regards,\r\n");
            b.Append(r.ReviewerName);
            b.Append("\r\n\r\n");
            b.Append("-------------------------\r\n");
            b.AppendFormat("This email has been automatically generated and sent to the address '{0}' ", r.Email);
            b.Append("as this address was entered into EditVoicepack (http://voicepack.example/FlightSimulator/EditVoicepack). ");
            b.Append("No more emails will be sent due to this specific request; however other requests in the system might generate emails to the same email address. ");
            b.Append("If you have not uploaded any data with EditVoicepack, another person has entered your email address into the system. If this is the case, please send a mail to reviewer@voicepack.example.");
            message.Body = b.ToString();
            SmtpMail.SmtpServer = "smtp.xs4all.nl";
            // A send that fails (server unreachable, message refused) ends here: nothing waits on
            // this thread, and an exception escaping it would end the whole process.
            try {
                SmtpMail.Send(message);
            }
            catch {
            }
        }

        /// <summary>
        /// Sends nothing for a pending request or one with an empty email string.
        /// </summary>
        static public void Send(Request r) {
            // Only send mails for approved or rejected modification requests
            // and only send for requests that have their email address entered
            if ((r.State != States.Pending) && (r.Email != "")) {
                new SendMail(r);
            }
        }
    }
}
