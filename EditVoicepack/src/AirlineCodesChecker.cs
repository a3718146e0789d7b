/*
 * Looks up an airline's full name, "known as" name and country for a modification's callsign by
 * posting a web form and scanning the returned HTML, then hands the result to a callback.
 * RetreiveInfo creates a PerformCheck, whose constructor starts a below-normal-priority worker
 * thread that runs ThreadCode. ThreadCode first checks a static cache keyed by the modification's
 * Identifier, which is shared by every check and guarded by a lock on the PerformCheck type. Only
 * identifiers of type "AIRLINE" are sent to the site. The callback runs on the worker thread, and
 * it receives null when the type is not "AIRLINE" and nothing is cached.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Net;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;

namespace EditVoicepack
{
    public class AirlineCodesChecker
    {
        private class PerformCheck
        {
            private Modification m;
            private AirlineCodesCheckerResultDelegate callback;

            public PerformCheck(Modification m, AirlineCodesCheckerResultDelegate callback)
            {
                this.m = m;
                this.callback = callback;
                Thread t = new Thread(new ThreadStart(ThreadCode));
                t.Name = "AirlineCodesChecker";
                t.Priority = ThreadPriority.BelowNormal;
                t.Start();
            }

            private static Hashtable cache = new Hashtable();
            private void ThreadCode()
            {
                AirlineCodesCheckerResult result;
                // A cached entry is reused for any identifier type; a miss yields null.
                lock (typeof(PerformCheck)) result = (AirlineCodesCheckerResult) cache[m.Identifier];
                if (result == null && m.IdentifierType == "AIRLINE")
                {
                    try
                    {
                        NameValueCollection formData = new NameValueCollection();
                        formData.Add("callsign",m.IdentifierName);
                        formData.Add("submit","Submit");
                        formData.Add("status","Y");
                        WebClient httpPostData = new WebClient();
                        byte[] response = httpPostData.UploadValues("http://www.airlinecodes.co.uk/airlcoderes.asp", "POST", formData);
                        // The response bytes are decoded as Windows code page 1252 before any
                        // matching.
                        string responseString = System.Text.Encoding.GetEncoding(1252).GetString(response);

                        AirlineCodesCheckerResult localResult = new AirlineCodesCheckerResult();
                        string previousString = "";
                        // Each line is tested for text between ">&nbsp;" and the next "<". Each
                        // captured value is either a label or a value, and a value is stored
                        // according to the label captured just before it. For example, a capture
                        // of "Country:" followed by a capture of "X" sets Country to "X".
                        foreach (string s in responseString.Split('\n'))
                        {
                            Match mResult = Regex.Match(s, @"\>&nbsp;([^\<]*)\<");
                            if (mResult.Success)
                            {
                                string element = HttpUtility.HtmlDecode(mResult.Groups[1].Value);
                                if (previousString == "Known As:")
                                    localResult.KnownAs = element;
                                else if (previousString == "Full Name:")
                                    localResult.Name = element;
                                else if (previousString == "Country:")
                                    localResult.Country = element;
                                else if (previousString == "Callsign:" && element.ToUpper() == m.IdentifierName.ToUpper())
                                {
                                    // A record is accepted only when its Callsign value matches
                                    // the requested name, ignoring case. Because of this, the
                                    // Known As, Full Name and Country rows must appear before the
                                    // Callsign row for those fields to be filled.
                                    result = localResult;
                                    break;
                                }
                                previousString = element;
                            }
                        }
                        // When no callsign matches, a "Not Found" result is built, and it is
                        // cached like a real hit.
                        if (result == null)
                        {
                            result = new AirlineCodesCheckerResult();
                            result.Name = "Not Found";
                        }

                        lock (typeof(PerformCheck))
                        {
                            // Another thread may have cached the same identifier in the meantime,
                            // and Hashtable.Add throws on a duplicate key, hence the check.
                            if (!cache.ContainsKey(m.Identifier)) cache.Add(m.Identifier, result);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are not cached, so a later call tries again; the exception
                        // message is shown through Name.
                        result = new AirlineCodesCheckerResult();
                        result.Name = ex.Message;
                    }
                }
                if (callback != null) callback(m,result);
            }
        }

        /// <summary>
        /// The constructor is private, so the class cannot be instantiated and RetreiveInfo is the
        /// only entry point.
        /// </summary>
        private AirlineCodesChecker()
        {
        }

        /// <summary>
        /// Returns at once; the result arrives later through the callback on another thread.
        /// </summary>
        public static void RetreiveInfo(Modification m, AirlineCodesCheckerResultDelegate callback)
        {
            new PerformCheck(m,callback);
        }
    }

    /// <summary>
    /// Every field starts as an empty string, so an unset property reads "" rather than null.
    /// </summary>
    public class AirlineCodesCheckerResult
    {
        private string name = "";
        public string Name
        {
 	        get { return name;}
	        set { name = value; }
        }

        private string knownAs = "";
        public string KnownAs
        {
            get { return knownAs; }
            set { knownAs = value; }
        }

        private string country = "";
        public string Country
        {
            get { return country; }
            set { country = value; }
        }
    }
}
