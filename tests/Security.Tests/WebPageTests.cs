/*
 * Checks the encryption pages of the shared web application. It reads keys and ciphertexts out of
 * the rendered pages, posts back their buttons and web methods, and decrypts the results locally
 * with the certificate's PFX through Newprivatekey's own X509 helpers. The last test drives
 * headless Chromium through chromedriver's WebDriver HTTP protocol to check that clicking the
 * page's button leaves an encryption of the typed text in the field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Web.Script.Serialization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using encryption;
using Xunit;
using static Security.Tests.WebApplication;

namespace Security.Tests
{
    [Collection("web")]
    public class WebPageTests
    {
        readonly WebApplication app;
        /// <summary>
        /// The PFX path and Password come from the fixture's constants.
        /// </summary>
        readonly string pfx = Path.Combine(RunDir, JanePfx);

        public WebPageTests(WebApplication app)
        {
            this.app = app;
        }

        string Decrypt(string encrypted)
        {
            // Every check on ciphertext goes through this helper, decrypting with the same PFX and
            // password.
            return new Newprivatekey().X509_Decrypt(encrypted, pfx, Password);
        }

        [Fact]
        public void DefaultPageAnswersWithTheMasterPage()
        {
            string html = Html(app.Get("Default.aspx"));
            Assert.Contains("id=\"ctl00_HeadHomeLink\" href=\"Default.aspx\"", html);
            // The master page is rendered, and it has no link to the key page.
            Assert.DoesNotContain("<a href=\"Newprivatekey.aspx\">", html);
        }

        [Fact]
        public void NewprivatekeyShowsTheCertificatesPublicKey()
        {
            X509Certificate2 cert = new X509Certificate2(pfx, Password);
            string html = Html(app.Get("Newprivatekey.aspx"));
            Assert.Equal(cert.PublicKey.Key.ToXmlString(false), Value(html, "txtprivatekey"));
            // Both the XML form of the public key and the Base64 of its raw bytes must match the
            // PFX's certificate.
            Assert.Equal(Convert.ToBase64String(cert.GetPublicKey()), Value(html, "txtpublickey"));
        }

        [Fact]
        public void Button1EncryptsHiAndDecryptsItBack()
        {
            string html = Html(app.PostBack("Newprivatekey.aspx", "Button1"));
            Assert.Equal("Hi", Decrypt(Value(html, "txtencrypted")));
            Assert.Equal("Hi", Value(html, "txtdecrypted"));
        }

        [Fact]
        public void VerifyDecryptsWhatTheUserEnteredAndFailsOnOtherText()
        {
            string encrypted = Newprivatekey.X509_Encrypt("Another text", pfx, Password);
            Assert.Equal("Another text", Value(Html(app.PostBack("Newprivatekey.aspx", "btnverify", "txtencrypted", encrypted)), "txtdecrypted"));
            // 344 Base64 characters decode to 256 bytes, which the page cannot decrypt, so the
            // postback fails with a server error.
            Assert.Equal(HttpStatusCode.InternalServerError, app.PostBack("Newprivatekey.aspx", "btnverify", "txtencrypted", new string('A', 344)).StatusCode);
        }

        [Fact]
        public void Decrypt0EncryptsPlainTextUnderThePagesKey()
        {
            string source = File.ReadAllText(Path.Combine(Root, "src", "encryption", "Newprivatekey.aspx.cs"));
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // The page's key is read from the RSAKeyValue literal in its own source file, so this
            // test needs the source tree.
            rsa.FromXmlString(Regex.Match(source, "@\"(<RSAKeyValue>.*?)\"").Groups[1].Value);
            string html = Html(app.PostBack("Newprivatekey.aspx", "btndecrypt0"));
            // The second argument, true, selects OAEP padding.
            Assert.Equal("plain text", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(Value(html, "txtencrypted")), true)));
        }

        [Fact]
        public void WebMethodsAnswerAnEncryptionOfTheirText()
        {
            Assert.Equal("x", Decrypt(app.PostJson("Newprivatekey.aspx/GetEncryptedString", "{\"str1\":\"x\"}")));
            // WebForm1's method takes no argument and answers with an encryption of Hi.
            Assert.Equal("Hi", Decrypt(app.PostJson("WebForm1.aspx/GetEncryptedString", "{}")));
        }

        [Fact]
        public void EncryptButtonShowsTheWebMethodsAnswerInTheBrowser()
        {
            using (Process driver = Process.Start(new ProcessStartInfo("chromedriver", "--port=9515") { UseShellExecute = false, RedirectStandardOutput = true }))
            using (HttpClient web = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9515/") })
            {
                string session = null;
                try
                {
                    // Session creation is retried while chromedriver starts up; a refused
                    // connection surfaces from .Result as an AggregateException.
                    for (int i = 0; session == null; i++)
                    {
                        try
                        {
                            session = (string)((Dictionary<string, object>)WebDriver(web, "session", new { capabilities = new { alwaysMatch = new Dictionary<string, object> { ["goog:chromeOptions"] = new {
                                binary = "/usr/bin/chromium", args = new[] { "--headless", "--no-sandbox", "--disable-gpu", "--no-first-run",
                                "--disable-background-networking", "--disable-component-update", "--disable-sync" } } } } }))["sessionId"];
                        }
                        catch (AggregateException) when (i < 50)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    WebDriver(web, "session/" + session + "/url", new { url = "http://127.0.0.1:8080/Newprivatekey.aspx" });
                    WebDriver(web, "session/" + session + "/element/" + Element(web, session, "txtencrypted") + "/value", new { text = "Hi" });
                    WebDriver(web, "session/" + session + "/element/" + Element(web, session, "btnPrvkey") + "/click", new { });
                    string encrypted = "Hi";
                    // The field still holds the typed Hi until the script replaces it, so it is
                    // polled up to 50 times, 200 ms apart.
                    for (int i = 0; i < 50 && encrypted == "Hi"; i++, Thread.Sleep(200))
                        encrypted = (string)WebDriver(web, "session/" + session + "/element/" + Element(web, session, "txtencrypted") + "/property/value", null);
                    Assert.Equal("Hi", Decrypt(encrypted));
                }
                finally
                {
                    // session is null when creation never succeeded; the driver process is killed
                    // either way.
                    if (session != null)
                        web.DeleteAsync("session/" + session).Wait();
                    driver.Kill();
                }
            }
        }

        static string Element(HttpClient web, string session, string id)
        {
            object element = WebDriver(web, "session/" + session + "/element", new { @using = "css selector", value = "#" + id });
            // W3C WebDriver returns the element reference under this fixed key.
            return (string)((Dictionary<string, object>)element)["element-6066-11e4-a52e-4f735466cecf"];
        }

        // One WebDriver command, a POST of body as JSON or a GET without one; returns the answer's value.
        static object WebDriver(HttpClient web, string path, object body)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            // A null body selects GET, which is used for reading a property; commands with a body
            // are POSTed as JSON.
            HttpResponseMessage response = body == null ? web.GetAsync(path).Result
                : web.PostAsync(path, new StringContent(json.Serialize(body), Encoding.UTF8, "application/json")).Result;
            string text = Html(response);
            Assert.True(response.IsSuccessStatusCode, text);
            // Every answer wraps its result in value, and a failed command fails the test with the
            // response body as the message.
            return json.Deserialize<Dictionary<string, object>>(text)["value"];
        }
    }
}
