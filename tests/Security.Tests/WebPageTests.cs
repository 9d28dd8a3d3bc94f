using System;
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
        readonly string pfx = Path.Combine(RunDir, JanePfx);

        public WebPageTests(WebApplication app)
        {
            this.app = app;
        }

        string Decrypt(string encrypted)
        {
            return new Newprivatekey().X509_Decrypt(encrypted, pfx, Password);
        }

        [Fact]
        public void DefaultPageAnswersWithTheMasterPage()
        {
            string html = Html(app.Get("Default.aspx"));
            Assert.Contains("id=\"ctl00_HeadHomeLink\" href=\"Default.aspx\"", html);
            Assert.Contains("<a href=\"Newprivatekey.aspx\">", html);
        }

        [Fact]
        public void NewprivatekeyShowsTheCertificatesPublicKey()
        {
            X509Certificate2 cert = new X509Certificate2(pfx, Password);
            string html = Html(app.Get("Newprivatekey.aspx"));
            Assert.Equal(cert.PublicKey.Key.ToXmlString(false), Value(html, "txtprivatekey"));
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
            Assert.Equal(HttpStatusCode.InternalServerError, app.PostBack("Newprivatekey.aspx", "btnverify", "txtencrypted", new string('A', 344)).StatusCode);
        }

        [Fact]
        public void Decrypt0EncryptsPlainTextUnderThePagesKey()
        {
            string source = File.ReadAllText(Path.Combine(Root, "src", "encryption", "Newprivatekey.aspx.cs"));
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(Regex.Match(source, "@\"(<RSAKeyValue>.*?)\"").Groups[1].Value);
            string html = Html(app.PostBack("Newprivatekey.aspx", "btndecrypt0"));
            Assert.Equal("plain text", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(Value(html, "txtencrypted")), true)));
        }

        [Fact]
        public void WebMethodsAnswerAnEncryptionOfHi()
        {
            Assert.Equal("Hi", Decrypt(app.PostJson("Newprivatekey.aspx/GetEncryptedString", "{\"str1\":\"x\"}")));
            Assert.Equal("Hi", Decrypt(app.PostJson("WebForm1.aspx/GetEncryptedString", "{}")));
        }
    }
}
