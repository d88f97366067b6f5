using System;
using System.IO;
using System.Net;
using System.Text;

namespace StdLib.Network {
    /// <summary>
    /// Class for handling HTTP communication.
    /// </summary>
    public class HTTPWrapper {
        /// <summary>
        /// Limits: declared bodies up to 64 MiB, read in blocks of 256 KiB.
        /// </summary>
        private const int _iMaxContentSize = 67108864;
        private const int _iReadBlockSize = 262144;

        /// <summary>
        /// A body without a declared length is read into a 65536-byte buffer. Filling that buffer
        /// completely counts as too large.
        /// </summary>
        private const int _iUnknownSizeMax = 65536; //NB: Introduced for unknwon length WebResponse reading

        private HTTPWrapper() {
        }

        #region class Request - Encapsulates HTTP request.
        public class Request {
            /// <summary>
            /// Created on first use and shared by all Request instances.
            /// </summary>
            private static System.Text.UTF8Encoding _oUTF8Encoder;
            private static System.Text.UTF8Encoding UTF8Encoder {
                get {
                    if (_oUTF8Encoder == null)
                        _oUTF8Encoder = new System.Text.UTF8Encoding();
                    return _oUTF8Encoder;
                }
            }

            #region user-agent
            private const string _sDefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0)";
            private readonly string _sUserAgent;
            public string UserAgent { get { return _sUserAgent; } }
            #endregion
            #region http-method
            /// <summary>
            /// The constructor sets GET, so POST must be chosen explicitly.
            /// </summary>
            private bool _bMethodIsGet; //true - GET, false - POST
            private bool MethodIsPost { get { return !_bMethodIsGet; } }
            private string Method { get { return _bMethodIsGet ? "GET" : "POST"; } }
            /// <summary>
            /// A content type is sent only with POST bodies.
            /// </summary>
            private string ContentType { get { return _bMethodIsGet ? null : "application/x-www-form-urlencoded"; } }

            public void SetMethodGet() { _bMethodIsGet = true; }
            public void SetMethodPost() { _bMethodIsGet = false; }
            #endregion
            #region URL
            private string _sURL;
            public string URL {
                get { return _sURL; }
                set {
                    if (value == null)
                        throw new System.Exception( "Specified URL is null." );
                    if (value == "")
                        throw new System.Exception( "Specified URL is empty." );
                    _sURL = value;
                }
            }
            #endregion
            #region PostData for HTTP Post-method
            private byte[] _abPostData;	//NB: keep pack PostData as byte array as it is supported better by MemoryStream / StreamReader / StreamWriter classes

            /// <summary>
            /// The getter throws while no data is set, so generating a POST request without data
            /// fails.
            /// </summary>
            public byte[] PostData {
                get {
                    if (_abPostData == null)
                        throw new System.Exception( "PostData is null." );
                    if (_abPostData.Length == 0)
                        throw new System.Exception( "PostData is empty." );
                    return _abPostData;
                }
                set {
                    if (value == null)
                        throw new System.Exception( "Specified PostData is null." );
                    if (value.Length == 0)
                        throw new System.Exception( "Specified PostData is empty." );
                    // The array is copied so that later changes to the caller's array do not alter
                    // the request body.
                    _abPostData = (byte[]) value.Clone();
                }
            }

            public void SetPostData(string sPostData) {
                // An empty string encodes to zero bytes and is rejected by the PostData setter.
                this.PostData = UTF8Encoder.GetBytes(sPostData);
            }
            #endregion
            #region CookiesWrapper
            private CookiesWrapper _oCookiesWrapper;
            /// <summary>
            /// When this is null, the request neither sends cookies nor keeps those the server
            /// returns.
            /// </summary>
            public CookiesWrapper CookiesWrapper {
                get { return _oCookiesWrapper; }
                set { _oCookiesWrapper = value; }
            }
            #endregion
            #region public login / password (for HTTP-authentication)
            private string _sLogin;
            private string _sPassword;

            public string Login { get { return _sLogin; } }
            public string Password { get { return _sPassword; } }

            public void RemoveLoginPassword() {
                _sLogin = null;
                _sPassword = null;
            }
            /// <summary>
            /// Both values are set together and cleared together, so a non-null login always comes
            /// with a non-null password.
            /// </summary>
            public void SetLoginPassword( string sLogin, string sPassword ) {
                if (sLogin == null || sPassword == null)
                    throw new System.Exception( "Login or password is null." );
                if (sLogin == "" || sPassword == "")
                    throw new System.Exception( "Login or password is empty." );
                _sLogin = sLogin;
                _sPassword = sPassword;
            }
            #endregion

            #region constructors
            /// <summary>
            /// The URL goes through its property, so the same null and empty checks apply.
            /// </summary>
            public Request( string sURL, string sUserAgent ) {
                if (sUserAgent == null)
                    throw new System.Exception( "Specified UserAgent is null." );
                if (sUserAgent == "")
                    throw new System.Exception( "Specified UserAgent is empty." );
                _sUserAgent = sUserAgent;
                this.SetMethodGet();
                this.URL = sURL;
                _abPostData = null;
                _oCookiesWrapper = null;
                this.RemoveLoginPassword();
            }
            public Request( string sURL ) : this( sURL, _sDefaultUserAgent ) {
            }
            #endregion

            #region public HttpWebRequest GenerateHTTPRequest() - Wraps current state of Request in HTTP-request object, e.g. to get the response.
            /// <summary>
            /// Generates HTTP-request based on the current state of the wrapper.
            /// </summary>
            /// <returns>
            /// The HTTP-request.
            /// </returns>
            /// <remarks>
            /// <para>
            /// After the request is generated, it can be used w/o worries, e.g., to get the response
            /// from the web server. Changing the wrapper's state after this has no effect on the request objects.
            /// </para>
            /// </remarks>
            public HttpWebRequest GenerateHTTPRequest() {
                // WebRequest.Create returns an HttpWebRequest only for http and https URLs. Any
                // other scheme makes this cast throw.
                HttpWebRequest oHTTPRequest = (HttpWebRequest) HttpWebRequest.Create( this.URL );
                oHTTPRequest.UserAgent = this.UserAgent;

                oHTTPRequest.Method = this.Method;


                // The container is passed by reference, so cookies set by the server land in the
                // same CookiesWrapper and are available to later requests.
                oHTTPRequest.CookieContainer = this.CookiesWrapper;

                if (_sLogin != null)
                    oHTTPRequest.Credentials = new NetworkCredential( _sLogin, _sPassword );

                // The POST body is written here, so the request has already been sent once this
                // method returns.
                if (this.MethodIsPost) {
                    oHTTPRequest.ContentType = this.ContentType;
                    // ContentLength must be set before GetRequestStream is called.
                    oHTTPRequest.ContentLength = PostData.Length;
                    Stream oReqStr = oHTTPRequest.GetRequestStream();
                    oReqStr.Write( PostData, 0, PostData.Length );
                    oReqStr.Close();
                }

                return oHTTPRequest;
            }
            #endregion
        }
        #endregion

        #region static public byte[] GetResponseBytes() - Reads all bytes returned by the given HTTP request, and reports exception upon failure.
        /// <summary>
        /// Downloads the contents specified by the Http request. Generates an exception on error.
        /// </summary>
        /// <param name="oRequest">
        /// Structure specifying the web-site/URL to downolad and the browsing options.
        /// </param>
        /// <returns>
        /// The downloaded page as a raw byte array. Depending on the request, it
        /// can be e.g. an UTF-8 encoded html text.
        /// </returns>
        /// <exception cref="System.Exception">Exception is thrown when the given URL cannot be downloaded.</exception>
        public static byte[] GetResponseBytes( Request oRequest ) {
            WebResponse oResponse = null;
            Stream oReceiveStream = null;
            try {
                //get the response and let all the stuff to file
                oResponse = oRequest.GenerateHTTPRequest().GetResponse();

                // An oversized declared length is rejected before anything is read.
                if (oResponse.ContentLength > _iMaxContentSize)	//NB: (oResponse.ContentLength < 0) indicates invalid/unknwon content length; CAN'T be checked this way.
                    throw new System.Exception( "WebResponse content length is longer than supported." );
                // An empty body is treated as an error.
                if (oResponse.ContentLength == 0)
                    throw new System.Exception( "WebResponse content length is less or equal to zero." );

                //open the content stream
                oReceiveStream = oResponse.GetResponseStream();

                //Create a muted byte[], that is returned
                int iLeftCntBytesToRead = ((oResponse.ContentLength > 0) ? ((int) oResponse.ContentLength) : _iUnknownSizeMax);
                byte[] abResult = new byte[iLeftCntBytesToRead];
                int iCurrWritingPos = 0;
                int iCurrCntRead;
                // Read may return fewer bytes than requested. The loop ends at end of stream (0
                // bytes read) or when the buffer is full.
                do {
                    int iCurrCntToRead = ((iLeftCntBytesToRead >= _iReadBlockSize) ? _iReadBlockSize : iLeftCntBytesToRead);
                    iCurrCntRead = oReceiveStream.Read( abResult, iCurrWritingPos, iCurrCntToRead );
                    iCurrWritingPos += iCurrCntRead;
                    iLeftCntBytesToRead -= iCurrCntRead;
                } while (iCurrCntRead > 0 && iLeftCntBytesToRead > 0);

                // With a declared length, a stream that ends early is an error.
                if (oResponse.ContentLength > 0) {
                    if (iLeftCntBytesToRead > 0)
                        throw new System.Exception( "Cannot read the whole content of the WebResponse." );
                    return abResult;
                } else {	// Reading content stream of undetermined length (for Content-length = -1) - we figure out what we read ourselves, and cut out the end of the buffer to only read bytes.
                    // With an unknown length, an empty body is an error.
                    if (iCurrWritingPos <= 0)
                        throw new System.Exception( "WebResponse with unknown size read data with non positive length." );
                    // If the buffer is exactly full, the length check is ambiguous, so even a body
                    // of exactly 65536 bytes is rejected.
                    if (iLeftCntBytesToRead == 0)
                        throw new System.Exception( "WebResponse with unknown size is too large to read." );
                    // The buffer is trimmed to the bytes actually read. For example, 1000 bytes
                    // read returns a 1000-byte array.
                    byte[] abTrimmedResult = new byte[iCurrWritingPos];
                    for (int iCurrCopyPos = 0; iCurrCopyPos < iCurrWritingPos; iCurrCopyPos++) {
                        abTrimmedResult[iCurrCopyPos] = abResult[iCurrCopyPos];
                    }

                    return abTrimmedResult;
                }
            }
            catch (System.Exception e) {
                // Every failure, including the length checks above, is reported with the URL. Only
                // the inner message is kept.
                throw new System.Exception( "Error reading URL [" + oRequest.URL + "]: " + e.Message );
            }
            finally {
                // close the stream and response
                if (oReceiveStream != null)
                    try { oReceiveStream.Close(); }
                    catch (System.Exception) { }
                // Errors from closing are swallowed so that they cannot replace the exception
                // already in flight.
                if (oResponse != null)
                    try { oResponse.Close(); }
                    catch (System.Exception) { }
            }
        }
        #endregion
        #region static public string GetResponseString() - Reads the downloaded content of the URL encoded with UTF-8, and reports exception upon failure.
        /// <summary>
        /// Downloads the contents specified by the Http request, and transforms the received byte data into UTF8-encoded text.
        /// Generates local exception on error.
        /// </summary>
        /// <param name="oRequest">
        /// Structure specifying the web-site/URL to downolad and the HTTP-browsing options.
        /// </param>
        /// <returns>
        /// The data downloaded from the Http request and transformed to a string with UTF8 codepage.
        /// </returns>
        public static string GetResponseString( Request oRequest ) {
            // The bytes are decoded as UTF-8 whatever charset the server declares.
            return System.Text.Encoding.UTF8.GetString( GetResponseBytes( oRequest ) );	// NB: GetResponseBytes does the required error reporting
        }
        #endregion

        /// <summary>
        /// Saves given Http-Request response into given file. File is overwrited if exists. 
        /// </summary>
        /// <param name="oRequest"> Basic HTTP-Request url and otherdata.</param>
        /// <param name="sFileName">Local target file.</param>
        private static void WriteResponseToFile( Request oRequest, string sFileName ) {
            // The file is created only after the download succeeds, so a failed download leaves an
            // existing file untouched. File.Create overwrites it otherwise.
            FileStream oDestinationFile = null;
            try {
                byte[] response = GetResponseBytes( oRequest );
                oDestinationFile = File.Create( sFileName );
                oDestinationFile.Write( response, 0, response.Length );
            }
            catch (System.Exception e) {
                throw new System.Exception( "Cannot write HTTP-response to file: " + e.Message );
            }
            finally {
                if (oDestinationFile != null)
                    oDestinationFile.Close();
            }
        }
    }
}
