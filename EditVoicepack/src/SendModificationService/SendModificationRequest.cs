/*
 * Client proxy for a SOAP web service with four operations: checking whether a request can be
 * sent, uploading a modification, listing pending requests and updating their states. Each
 * operation has a blocking method plus a Begin/End pair. All of them hand the operation name and
 * an argument array to the SoapHttpClientProtocol base class, which sends a document/literal
 * wrapped SOAP message to the URL chosen in the constructor. Results come back as an object array
 * whose first element is cast to the declared return type. An End method must be given the
 * IAsyncResult returned by the matching Begin call on the same instance.
 */
namespace EditVoicepack.SendModificationService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members. The binding attribute
    /// supplies the binding name and XML namespace that the operations below are declared against.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SendModificationRequestSoap", Namespace="http://service.example/FlightSimulator/EditVoicepack/")]
    public class SendModificationRequest : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public SendModificationRequest() {
            // Default endpoint, unless the program's .config has the setting
            // EditVoicepack.SendModificationService.SendModificationRequest. Assigning Url on an
            // instance redirects all of that instance's calls.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["EditVoicepack.SendModificationService.SendModificationRequest"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://service.example/SendModificationRequest.asmx";
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/FlightSimulator/EditVoicepack/CanSendRequest", RequestNamespace="http://service.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://service.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CanSendRequest(string identifier, string gvpFilename, uint gvpFileLength) {
            // The base class finds the method named by this string on this type to read its SOAP
            // attributes. The name must therefore match the C# method, and the array must list the
            // arguments in the declared parameter order.
            object[] results = this.Invoke("CanSendRequest", new object[] {
                        identifier,
                        gvpFilename,
                        gvpFileLength});
            // The operation's single return value is the first element of the results array.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the same CanSendRequest call without blocking; callback runs when it completes,
        /// and asyncState is handed back through the returned IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginCanSendRequest(string identifier, string gvpFilename, uint gvpFileLength, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CanSendRequest", new object[] {
                        identifier,
                        gvpFilename,
                        gvpFileLength}, callback, asyncState);
        }
        
        /// <summary>
        /// Waits for the call begun by BeginCanSendRequest and rethrows any failure from it, then
        /// returns the same string the blocking method would.
        /// </summary>
        public string EndCanSendRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/FlightSimulator/EditVoicepack/Upload", RequestNamespace="http://service.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://service.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Upload(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification) {
            // Eight arguments, sent in declared order; the Modification object is serialized to
            // XML alongside the strings and the file length.
            object[] results = this.Invoke("Upload", new object[] {
                        type,
                        comment,
                        name,
                        email,
                        evpVersion,
                        gvpFilename,
                        gvpFileLength,
                        modification});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpload(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification, System.AsyncCallback callback, object asyncState) {
            // Uses the same name and argument order as Upload, whose attributes the base class
            // reads for the asynchronous call as well.
            return this.BeginInvoke("Upload", new object[] {
                        type,
                        comment,
                        name,
                        email,
                        evpVersion,
                        gvpFilename,
                        gvpFileLength,
                        modification}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginUpload; the result is cast exactly as in the
        /// blocking Upload.
        /// </summary>
        public string EndUpload(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The return attributes make the serializer expect the result as an array element in its
        /// own namespace, each item named "requests" and none of them null.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/FlightSimulator/EditVoicepack/GetPending", RequestNamespace="http://service.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://service.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("requests", Namespace="html://service.example/FlightSimulator/EditVoicepack", IsNullable=false)]
        [return: System.Xml.Serialization.XmlArrayAttribute(Namespace="html://service.example/FlightSimulator/EditVoicepack")]
        public Request[] GetPending() {
            // The operation takes no arguments, so an empty array is passed rather than null.
            object[] results = this.Invoke("GetPending", new object[0]);
            // The serializer has already built the Request objects; the cast only restores the
            // static type.
            return ((Request[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetPending(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPending", new object[0], callback, asyncState);
        }
        
        public Request[] EndGetPending(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Request[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://service.example/FlightSimulator/EditVoicepack/UpdateStates", RequestNamespace="http://service.example/FlightSimulator/EditVoicepack/", ResponseNamespace="http://service.example/FlightSimulator/EditVoicepack/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateStates(ReviewUpdateRequestFeedbacks updaterequestfeedback) {
            // The operation returns nothing, so the results array from Invoke is discarded.
            this.Invoke("UpdateStates", new object[] {
                        updaterequestfeedback});
        }
        
        public System.IAsyncResult BeginUpdateStates(ReviewUpdateRequestFeedbacks updaterequestfeedback, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateStates", new object[] {
                        updaterequestfeedback}, callback, asyncState);
        }
        
        /// <summary>
        /// Still needed to complete the call and surface any failure, even though there is no
        /// result to return.
        /// </summary>
        public void EndUpdateStates(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
}
