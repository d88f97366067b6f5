/*
 * Tests for the cookie, HTTP and HTML helpers of StdLib.Network, run in the temporary folder from
 * TempFolderTests. The HTTP test starts an HttpListener on a free loopback port and serves it from
 * a background thread. That thread records each request and echoes back its method and body, so
 * the assertions can check both what the client sent and what it got.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StdLib.Network;
using Xunit;

namespace StdLib.Tests
{
    public class NetworkTests : TempFolderTests
    {
        /// <summary>
        /// Binds to port 0 so the OS picks a free port, reads that port back, then releases it for
        /// the caller.
        /// </summary>
        private static int FreePort()
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
            oListener.Start();
            int iPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
            oListener.Stop();
            return iPort;
        }

        private CookiesWrapper WriteAndReadCookies(string sDomain)
        {
            string sFile = Path.Combine(m_sDir, "cookies.txt");
            // Two cookies separated by a blank line. The first has space-separated fields and the
            // second a tab between name and value; both must appear in the header.
            File.WriteAllText(sFile, "SESSIONID 17 " + sDomain + " /\n\nTheme\tdark " + sDomain + " /\n");
            return new CookiesWrapper(sFile);
        }

        [Fact]
        public void CookiesWrapper_ReadsTextFile_AndRoundTripsThroughBinFile()
        {
            CookiesWrapper oCookies = WriteAndReadCookies("127.0.0.1");
            string sBinFile = Path.Combine(m_sDir, "cookies");
            // SaveToBinFile adds the .bin extension itself, and ReadFromBinFile takes the same
            // base name.
            oCookies.SaveToBinFile(sBinFile);
            Assert.True(File.Exists(sBinFile + ".bin"));

            CookiesWrapper oRead = CookiesWrapper.ReadFromBinFile(sBinFile);
            Assert.Equal("SESSIONID=17; Theme=dark", oRead.GetCookieHeader(new Uri("http://127.0.0.1/page")));

            // A line with only two fields is rejected.
            File.WriteAllText(Path.Combine(m_sDir, "bad.txt"), "OnlyName 1\n");
            Exception oError = Assert.Throws<Exception>(() => new CookiesWrapper(Path.Combine(m_sDir, "bad.txt")));
            Assert.Contains("number of elements", oError.Message);
            Assert.Throws<Exception>(() => CookiesWrapper.ReadFromTxtFile(Path.Combine(m_sDir, "missing.txt")));
        }

        [Fact]
        public void HTTPWrapper_GetPostAuthenticationAndErrors_AgainstLocalListener()
        {
            int iPort = FreePort();
            string sBase = "http://127.0.0.1:" + iPort + "/";
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add(sBase);
            oListener.Start();
            List<string> asSeen = new List<string>();
            Thread oServer = new Thread(() =>
            {
                try
                {
                    // Runs until the finally block closes the listener. GetContext then throws,
                    // the catch ends the thread, and IsBackground keeps the thread from holding
                    // the process open.
                    while (true)
                    {
                        HttpListenerContext oContext = oListener.GetContext();
                        HttpListenerRequest oRequest = oContext.Request;
                        string sBody = new StreamReader(oRequest.InputStream).ReadToEnd();
                        string sAuth = oRequest.Headers["Authorization"];
                        // asSeen is shared with the test thread, so both sides lock it.
                        lock (asSeen)
                            asSeen.Add(oRequest.HttpMethod + " " + oRequest.Url.AbsolutePath + " cookie=" + oRequest.Headers["Cookie"] + " agent=" + oRequest.UserAgent + " auth=" + sAuth + " body=" + sBody);
                        // An unauthenticated /secret gets 401 with a Basic challenge, which makes
                        // the client resend the request with credentials.
                        if (oRequest.Url.AbsolutePath == "/secret" && sAuth == null)
                        {
                            oContext.Response.StatusCode = 401;
                            oContext.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                            oContext.Response.Close();
                            continue;
                        }
                        // Every other request gets METHOD:body back, so a GET without a body
                        // answers "GET:".
                        byte[] abReply = Encoding.UTF8.GetBytes(oRequest.HttpMethod + ":" + sBody);
                        oContext.Response.ContentLength64 = abReply.Length;
                        oContext.Response.OutputStream.Write(abReply, 0, abReply.Length);
                        oContext.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            oServer.IsBackground = true;
            oServer.Start();
            try
            {
                HTTPWrapper.Request oGet = new HTTPWrapper.Request(sBase + "page", "StdLibTest/1.0");
                oGet.CookiesWrapper = WriteAndReadCookies("127.0.0.1");
                Assert.Equal("GET:", HTTPWrapper.GetResponseString(oGet));

                // No user agent is given here, and the server sees one starting with Mozilla/4.0.
                HTTPWrapper.Request oPost = new HTTPWrapper.Request(sBase + "form");
                oPost.CookiesWrapper = WriteAndReadCookies("127.0.0.1");
                oPost.SetMethodPost();
                oPost.SetPostData("a=1&b=two");
                Assert.Equal(Encoding.UTF8.GetBytes("POST:a=1&b=two"), HTTPWrapper.GetResponseBytes(oPost));

                HTTPWrapper.Request oSecret = new HTTPWrapper.Request(sBase + "secret");
                oSecret.SetLoginPassword("user", "pa55");
                Assert.Equal("GET:", HTTPWrapper.GetResponseString(oSecret));

                lock (asSeen)
                {
                    Assert.Equal("GET /page cookie=SESSIONID=17; Theme=dark agent=StdLibTest/1.0 auth= body=", asSeen[0]);
                    Assert.StartsWith("POST /form cookie=SESSIONID=17; Theme=dark agent=Mozilla/4.0", asSeen[1]);
                    Assert.EndsWith("body=a=1&b=two", asSeen[1]);
                    // The last recorded request is the retry after the 401. It carries Basic
                    // credentials made from login and password joined by a colon.
                    Assert.Equal("auth=Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pa55")) + " body=", asSeen[asSeen.Count - 1].Substring(asSeen[asSeen.Count - 1].IndexOf("auth=")));
                }

                // Nothing listens on a second free port, so the request fails with a message that
                // starts with the URL.
                HTTPWrapper.Request oDead = new HTTPWrapper.Request("http://127.0.0.1:" + FreePort() + "/x");
                Exception oError = Assert.Throws<Exception>(() => HTTPWrapper.GetResponseBytes(oDead));
                Assert.StartsWith("Error reading URL [http://127.0.0.1:", oError.Message);
                // An empty user agent and empty post data are both refused.
                Assert.Throws<Exception>(() => new HTTPWrapper.Request(sBase, ""));
                Assert.Throws<Exception>(() => oPost.SetPostData(""));
            }
            finally
            {
                oListener.Close();
            }
        }

        [Fact]
        public void HTMLWrapperHref_WalksLinksAndLabels()
        {
            // The first anchor uses an upper-case HREF with spaces around the equals sign and
            // inside the quotes. GetLink returns the raw value and GetTrimmedLink trims it.
            HTMLWrapper.Href oHref = new HTMLWrapper.Href("<p><a HREF = \" /one \">First</a> text <a class=x href=\"two.html\">Second <b>x</b></a></p>");
            Assert.Equal(" /one ", oHref.GetLink());
            Assert.Equal("/one", oHref.GetTrimmedLink());
            Assert.Equal("First", oHref.GetLabel());
            Assert.True(oHref.FindNext());
            Assert.Equal("two.html", oHref.GetLink());
            Assert.Equal(oHref.HTMLDoc.IndexOf("two.html"), oHref.LinkStart);
            // The label stops at the first tag inside the anchor, so only the text before <b> is
            // returned.
            Assert.Equal("Second ", oHref.GetLabel());
            // When no further link exists, FindNext returns false and the last link stays current.
            Assert.False(oHref.FindNext());
            Assert.Equal("two.html", oHref.GetLink());
            // The second anchor is cut off before its closing >, so it does not count as a link.
            oHref = new HTMLWrapper.Href("Links: <a href=\"x\">A</a> and <a href=\"y\"");
            Assert.Equal("x", oHref.GetLink());
            Assert.Equal("A", oHref.GetLabel());
            Assert.False(oHref.FindNext());
            // An anchor whose content starts with a tag has an empty label.
            oHref = new HTMLWrapper.Href("<a href=\"i\"><img src=\"i.png\"></a> <a href=\"y\">Y</a>");
            Assert.Equal("i", oHref.GetLink());
            Assert.Equal("", oHref.GetLabel());
            Assert.True(oHref.FindNext());
            Assert.Equal("y", oHref.GetLink());
            // A document without any link, including an empty one, cannot be used to build an
            // Href.
            Assert.Throws<Exception>(() => new HTMLWrapper.Href("<p>no links</p>"));
            Assert.Throws<Exception>(() => new HTMLWrapper.Href(""));
        }
    }
}
