/*
 * Provides a SOAP client proxy for an update web service with two operations, CheckVersion and
 * GetVoicepackUpdates. Each operation can be called blocking, or through a Begin/End pair for
 * asynchronous use. Every request advertises gzip support, and every HTTP response, on both the
 * sync and async paths, is wrapped in HttpWebResponseDecompressed before the SOAP layer reads it.
 * CheckVersionResult is the XML-serialized reply of CheckVersion.
 */
namespace EditVoicepack.UpdateService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateSoap", Namespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/")]
    public class Update : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Default endpoint, unless the program's .config has the setting EditVoicepack.UpdateService.Update.
        /// Assigning Url on an instance sends its requests to another server.
        /// </summary>
        public Update() {
            // AppSettings returns null when the key is missing from the config file, and that case
            // selects the fallback below.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["EditVoicepack.UpdateService.Update"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                // The fallback address points at the local machine.
                this.Url = "http://localhost/FlightSimulator/EditVoicepack/Update.asmx";
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://voicepack-updates.example/FlightSimulator/EditVoicepack/CheckVersion", RequestNamespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public CheckVersionResult CheckVersion(string version, System.DateTime lastupdate, string webdisplaystring, string gvpfilename, uint gvpfilelength) {
            // Invoke serializes the arguments in this order to match the web method's parameters;
            // results[0] holds the method's return value.
            object[] results = this.Invoke("CheckVersion", new object[] {
                        version,
                        lastupdate,
                        webdisplaystring,
                        gvpfilename,
                        gvpfilelength});
            return ((CheckVersionResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCheckVersion(string version, System.DateTime lastupdate, string webdisplaystring, string gvpfilename, uint gvpfilelength, System.AsyncCallback callback, object asyncState) {
            // BeginInvoke returns immediately and passes callback and asyncState through
            // unchanged. EndCheckVersion must then be called with the returned IAsyncResult to get
            // the result or the exception.
            return this.BeginInvoke("CheckVersion", new object[] {
                        version,
                        lastupdate,
                        webdisplaystring,
                        gvpfilename,
                        gvpfilelength}, callback, asyncState);
        }
        
        /// <remarks/>
        public CheckVersionResult EndCheckVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CheckVersionResult)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://voicepack-updates.example/FlightSimulator/EditVoicepack/GetVoicepackUpdates", RequestNamespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute(Namespace="html://voicepack-updates.example/FlightSimulator/EditVoicepack")]
        public LocalDataStorage GetVoicepackUpdates(System.DateTime lastupdate, string gvpfilename, uint gvpfilelength) {
            // The arguments are sent in the same order as the parameters, and the single return
            // value comes back as results[0].
            object[] results = this.Invoke("GetVoicepackUpdates", new object[] {
                        lastupdate,
                        gvpfilename,
                        gvpfilelength});
            return ((LocalDataStorage)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetVoicepackUpdates(System.DateTime lastupdate, string gvpfilename, uint gvpfilelength, System.AsyncCallback callback, object asyncState) {
            // This is paired with EndGetVoicepackUpdates, in the same way BeginCheckVersion is
            // paired with EndCheckVersion.
            return this.BeginInvoke("GetVoicepackUpdates", new object[] {
                        lastupdate,
                        gvpfilename,
                        gvpfilelength}, callback, asyncState);
        }
        
        /// <remarks/>
        public LocalDataStorage EndGetVoicepackUpdates(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((LocalDataStorage)(results[0]));
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            System.Net.WebRequest webRequest = base.GetWebRequest(uri);

            // The header only permits compression; the server may still reply uncompressed.
            webRequest.Headers.Add("Accept-Encoding", "gzip");
            return webRequest;
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request) 
        {
            // The base response is cast to HttpWebResponse and wrapped, so the SOAP deserializer
            // reads the body through the decompressing wrapper.
            return new HttpWebResponseDecompressed((System.Net.HttpWebResponse)base.GetWebResponse(request));
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request, System.IAsyncResult result) 
        {
            // The async path needs its own override; without it, Begin/End calls would bypass the
            // wrapper.
            return new HttpWebResponseDecompressed((System.Net.HttpWebResponse)base.GetWebResponse(request, result));
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://voicepack-updates.example/FlightSimulator/EditVoicepack/")]
    public class CheckVersionResult {

        /// <remarks/>
        public string WebDisplay;

        /// <remarks/>
        public bool ForceWebDisplay;

        /// <remarks/>
        public string WebDisplayedString;

        /// <remarks/>
        public bool VoicepackUpdatesAvailable;

        /// <remarks/>
        public bool ProgramUpdatesAvailable;
    }

}
