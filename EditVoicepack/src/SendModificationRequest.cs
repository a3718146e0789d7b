/*
 * Client proxy for a SOAP web service, built on SoapHttpClientProtocol, for four remote
 * operations: asking whether a voicepack request may be sent, uploading a modification, fetching
 * pending requests, and posting review feedback. Each operation has a blocking method plus a
 * Begin/End pair. The IAsyncResult returned by Begin must be handed to the matching End method.
 * The endpoint comes from the inherited Url property, which the constructor fills in.
 */
namespace EditVoicepack
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger skip over these generated call wrappers.
    /// WebServiceBinding names the SOAP binding that every method attribute below belongs to.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "SendModificationRequestSoap", Namespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/")]
    public class SendModificationRequest : System.Web.Services.Protocols.SoapHttpClientProtocol
    {

        /// <summary>
        /// Url is an inherited settable property, so a caller can point the proxy at another
        /// endpoint after construction, as long as it does so before the first call.
        /// </summary>
        public SendModificationRequest()
        {
            this.Url = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/SendModificationRequest.asmx";
        }

        /// <summary>
        /// Literal use with the wrapped parameter style sends the arguments as child elements of
        /// one element named after the operation. The first string in the attribute is the
        /// SOAPAction header value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/CanSendRequest", RequestNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", ResponseNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CanSendRequest(string identifier, string gvpFilename, uint gvpFileLength)
        {
            // Invoke serializes the arguments in array order, so the order must match the
            // operation's parameter list. Its result array carries the response's return value at
            // index 0.
            object[] results = this.Invoke("CanSendRequest", new object[] {
                        identifier,
                        gvpFilename,
                        gvpFileLength});
            return ((string)(results[0]));
        }

        /// <summary>
        /// Returns at once without waiting for the response. The callback runs when the call
        /// completes, and asyncState comes back through IAsyncResult.AsyncState.
        /// </summary>
        public System.IAsyncResult BeginCanSendRequest(string identifier, string gvpFilename, uint gvpFileLength, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("CanSendRequest", new object[] {
                        identifier,
                        gvpFilename,
                        gvpFileLength}, callback, asyncState);
        }

        public string EndCanSendRequest(System.IAsyncResult asyncResult)
        {
            // Blocks until the response arrives if it has not yet done so. Errors raised during
            // the call are thrown here rather than from BeginCanSendRequest.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/Upload", RequestNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", ResponseNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Upload(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification)
        {
            // Eight values go out in this exact order. gvpFileLength is serialized as an unsigned
            // int, and modification is serialized as a nested element.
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

        public System.IAsyncResult BeginUpload(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification, System.AsyncCallback callback, object asyncState)
        {
            // Carries the same eight arguments as Upload, in the same order, plus the callback and
            // state.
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

        public string EndUpload(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// The two return attributes rename the array items to "requests" and set their namespace.
        /// With IsNullable false on the items, a null entry gets no element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/GetPending", RequestNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", ResponseNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayAttribute(Namespace = "html://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack")]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("requests", Namespace = "html://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack", IsNullable = false)]
        public Request[] GetPending()
        {
            // The operation takes no parameters, but Invoke still requires an argument array, so
            // an empty one is passed.
            object[] results = this.Invoke("GetPending", new object[0]);
            return ((Request[])(results[0]));
        }

        public System.IAsyncResult BeginGetPending(System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("GetPending", new object[0], callback, asyncState);
        }

        public Request[] EndGetPending(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((Request[])(results[0]));
        }

        /// <summary>
        /// With IsNullable true on the array, a null argument is sent as an explicit nil element
        /// instead of being left out.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/UpdateStates", RequestNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", ResponseNamespace = "http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateStates([System.Xml.Serialization.XmlArrayAttribute(Namespace="http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/UpdateRequestFeedback", IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute("list", Namespace="http://jaltavia.xs4all.nl/FlightSimulator/EditVoicepack/UpdateRequestFeedback", IsNullable=false)] ReviewUpdateRequestFeedback[] updaterequestfeedback)
        {
            // The operation returns nothing, so the result of Invoke is ignored.
            this.Invoke("UpdateStates", new object[] {
                        updaterequestfeedback});
        }

        public System.IAsyncResult BeginUpdateStates(ReviewUpdateRequestFeedback[] updaterequestfeedback, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("UpdateStates", new object[] {
                        updaterequestfeedback}, callback, asyncState);
        }

        public void EndUpdateStates(System.IAsyncResult asyncResult)
        {
            // Still needs to be called to finish the call and to see any failure, even though
            // there is no value to return.
            this.EndInvoke(asyncResult);
        }
    }
}
