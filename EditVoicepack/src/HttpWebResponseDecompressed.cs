/*
 * Lets code that reads through the general WebResponse type receive gzip bodies already inflated
 * by SharpZipLib's GZipInputStream. Each member forwards to the one wrapped HttpWebResponse. The
 * encoding is re-read from the wrapped response on every call, so GetResponseStream and
 * ContentLength always agree.
 */
using System.Net;
using ICSharpCode.SharpZipLib.GZip;

namespace EditVoicepack
{
    using System;
    using System.IO;
    using System.Runtime.Remoting;

    /// <remarks>
    /// This class wraps an HttpWebResponse. If the response reports gzip content encoding,
    /// GetResponseStream() returns a decompressing stream and ContentLength reports -1,
    /// because the decompressed length is not known. Otherwise the original response
    /// stream and ContentLength are returned.
    /// </remarks>
    public class HttpWebResponseDecompressed : WebResponse
    {
        /// <summary>
        /// The wrapped response; every member reads or writes through it.
        /// </summary>
        HttpWebResponse response;

        public HttpWebResponseDecompressed(HttpWebResponse response)
        {
            this.response = response;
        }

        public override string ContentType
        {
            get
            {
                return response.ContentType;
            }
            set
            {
                response.ContentType = value;
            }
        }

        public override WebHeaderCollection Headers
        {
            get
            {
                return response.Headers;
            }
        }

        public override Stream GetResponseStream()
        {
            // The match is exact: only the string "gzip" selects the decompressing stream, and any
            // other value returns the raw body.
            if (response.ContentEncoding == "gzip")
                return new GZipInputStream(response.GetResponseStream());
            else
                return response.GetResponseStream();
        }

        /// <summary>
        /// Closing the wrapped response also ends its body stream.
        /// </summary>
        public override void Close()
        {
            response.Close();
        }

        public override Uri ResponseUri
        {
            get
            {
                return response.ResponseUri;
            }
        }

        public override long ContentLength
        {
            get
            {
                // Uses the same exact "gzip" test as GetResponseStream.
                if (response.ContentEncoding == "gzip")
                    return -1;
                else
                    return response.ContentLength;
            }
            set
            {
                response.ContentLength = value;
            }
        }

        /// <summary>
        /// Remoting lifetime and proxy creation are delegated to the wrapped response as well.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return response.InitializeLifetimeService();
        }

        public override ObjRef CreateObjRef(Type requestedType)
        {
            return response.CreateObjRef(requestedType);
        }
    }
}
