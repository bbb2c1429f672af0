/*
 * Integration tests against the example web site, plus one unit test of SystemFunction.GetControl.
 * xUnit creates one WebSiteFixture for all WebTests and disposes it after the last test. The
 * fixture starts the site on two free ports and waits for both before any test runs. Get fetches
 * Default.aspx and decodes the body. This lets the tests compare page text whatever compression
 * the server chose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Xunit;

namespace Tiger.Common.Tests
{
    /// <summary>The example site (example/web/run.sh) under nginx and fastcgi-mono-server4.</summary>
    public class WebSiteFixture : IDisposable
    {
        public readonly string Url;
        private readonly Process _site;

        public WebSiteFixture()
        {
            // The first port is the public HTTP port that Url uses, and the second is the fastcgi
            // port. run.sh receives both in that order.
            int port = Servers.FreePort(), fastcgi = Servers.FreePort();
            _site = Servers.Start("bash", "example/web/run.sh " + port + " " + fastcgi);
            // If either wait fails, the site is already stopped and the fixture constructor
            // throws.
            Servers.WaitForPort(_site, port, 120);
            Servers.WaitForPort(_site, fastcgi, 60);
            Url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            Servers.Stop(_site);
        }
    }

    public class WebTests : IClassFixture<WebSiteFixture>
    {
        private readonly WebSiteFixture _web;

        public WebTests(WebSiteFixture web)
        {
            _web = web;
        }

        /// <summary>
        /// A null encoding sends no Accept-Encoding header. Setting ajax marks the request as a
        /// partial-page update. contentEncoding returns the response's Content-Encoding, or null if
        /// it has none.
        /// </summary>
        private string Get(string encoding, bool ajax, out string contentEncoding)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_web.Url + "Default.aspx");
            request.Timeout = 120000;
            if (encoding != null)
                request.Headers["Accept-Encoding"] = encoding;
            if (ajax)
                request.Headers["X-MicrosoftAjax"] = "Delta=true";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                contentEncoding = response.Headers["Content-Encoding"];
                Stream body = response.GetResponseStream();
                // Only gzip and deflate are decoded, and any other body is read as it is.
                if (contentEncoding == "gzip")
                    body = new GZipStream(body, CompressionMode.Decompress);
                else if (contentEncoding == "deflate")
                    body = new DeflateStream(body, CompressionMode.Decompress);
                using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CompressModuleFollowsAcceptEncoding()
        {
            string encoding;
            // Expected behaviour: identity gives no compression, and "gzip, deflate" picks gzip. A
            // deflate-only request gets deflate, and a request with no header still gets gzip. An
            // ajax request is not compressed even when it accepts gzip. Every decoded body must
            // match the plain one.
            string plain = Get("identity", false, out encoding);
            Assert.Null(encoding);
            Assert.Contains("Tiger.Common request helpers", plain);
            Assert.Equal(plain, Get("gzip, deflate", false, out encoding));
            Assert.Equal("gzip", encoding);
            Assert.Equal(plain, Get("deflate", false, out encoding));
            Assert.Equal("deflate", encoding);
            Assert.Equal(plain, Get(null, false, out encoding));
            Assert.Equal("gzip", encoding);
            Assert.Equal(plain, Get("gzip", true, out encoding));
            Assert.Null(encoding);
        }

        [Fact]
        public void PageShowsTheRequestHelpers()
        {
            string encoding;
            string page = Get("identity", false, out encoding);
            Assert.Contains("IsLocalMachine: True", page);
            Assert.Contains("BrowsingIP: 127.0.0.1", page);
            Assert.Contains("RequestHeader: " + _web.Url, page);
            Assert.Contains("URLFileExists(Default.aspx): True", page);
            Assert.Contains("URLFileExists(missing.aspx): False", page);
        }

        /// <summary>
        /// An empty control that is a naming container, so FindControl does not search inside it.
        /// </summary>
        private class NamingBox : Control, INamingContainer
        {
        }

        [Fact]
        public void GetControlFindsANestedControl()
        {
            // FindControl looks only inside one naming container; GetControl goes down into others.
            // (No Page here: making one switches Mono's appSettings to the web configuration.)
            Control root = new NamingBox();
            // Tree: root > panel > (first, box > deep). Panel is not a naming container, but box
            // is, so deep is hidden from root.FindControl.
            Panel panel = new Panel { ID = "panel" };
            Control box = new NamingBox { ID = "box" };
            Label deep = new Label { ID = "deep" };
            root.Controls.Add(panel);
            panel.Controls.Add(new Label { ID = "first" });
            panel.Controls.Add(box);
            box.Controls.Add(deep);
            Assert.Null(root.FindControl("deep"));
            Assert.Same(deep, SystemFunction.GetControl(root, "deep"));
            // An ID that is not in the tree gives null rather than an exception.
            Assert.Null(SystemFunction.GetControl(root, "none"));
        }
    }
}
