/*
 * Exercises the certificate pages of the web application, which the shared web fixture starts
 * once, by posting each form and reading its fields back. The tests compare against certificate
 * files in the run directory and swap or move files on disk to force failure paths, restoring them
 * in finally blocks. The extractor test also edits the machine Root store and the server's My
 * store, then cleans up afterwards.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;
using static Security.Tests.WebApplication;

namespace Security.Tests
{
    [Collection("web")]
    public class StorePageTests
    {
        readonly WebApplication app;
        /// <summary>
        /// The first certificate's key is what the submit and prv buttons are expected to show; the
        /// second is the one the feed is signed with and the extractor imports.
        /// </summary>
        readonly X509Certificate2 jane = new X509Certificate2(Path.Combine(RunDir, "janedoe.crt"));
        readonly X509Certificate2 john = new X509Certificate2(Path.Combine(RunDir, "johndoe.crt"));

        public StorePageTests(WebApplication app)
        {
            this.app = app;
        }

        [Fact]
        public void SubmitSignsAndVerifiesAgainstTheRecipientsCertificate()
        {
            string html = Html(app.PostBack("index.aspx", "btnSubmit", "txt9", "Jane Doe"));
            Assert.Contains("alert('Certificate  validated')", html);
            Assert.Equal(jane.GetPublicKeyString(), Value(html, "prvkey1"));

            string recipient = Path.Combine(RunDir, @"C:\Users\devuser\Desktop\richardroe.cer");
            File.Copy(recipient, recipient + ".saved", true);
            // Writing the other certificate over the recipient file makes validation fail; the
            // saved copy is restored even if the assertion throws.
            File.WriteAllBytes(recipient, john.RawData);
            try
            {
                Assert.Contains("alert('Certificate not validated')", Html(app.PostBack("index.aspx", "btnSubmit", "txt9", "Jane Doe")));
            }
            finally
            {
                File.Copy(recipient + ".saved", recipient, true);
            }

            // A name with no matching certificate makes the page fail with a server error whose
            // body carries the exception text.
            System.Net.Http.HttpResponseMessage noCert = app.PostBack("index.aspx", "btnSubmit", "txt9", "Nobody");
            Assert.Equal(HttpStatusCode.InternalServerError, noCert.StatusCode);
            Assert.Contains("No valid cert was found", Html(noCert));
        }

        [Fact]
        public void PrvSignsAndShowsThePublicKey()
        {
            Assert.Equal(jane.GetPublicKeyString(), Value(Html(app.PostBack("index.aspx", "btnprv", "txt9", "Jane")), "prvkey1"));
        }

        [Fact]
        public void RevocationShowsTheStoresCertificateAndItsCheck()
        {
            string html = Html(app.PostBack("Revocation.aspx", "btnCertificate"));
            Assert.Equal(jane.Thumbprint, Value(html, "txt9"));
            // The chain check of the store's certificate fails because its root is not trusted,
            // and the label shows both the result and the status.
            Assert.Equal("False UntrustedRoot", Value(html, "lbl1"));
        }

        [Fact]
        public void Button1SignsTheFeedAndWritesIt()
        {
            string html = Html(app.PostBack("getprivatekey.aspx", "Button1"));
            Assert.Equal(john.PublicKey.Key.ToXmlString(false), Value(html, "TextBox1"));
            Assert.NotEqual("", Value(html, "TextBox4"));

            // Whitespace must be kept exactly as written, or the signed content would no longer
            // match its digest.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(File.ReadAllText(Path.Combine(RunDir, "C:\\\\Users\\\\devuser\\\\Desktop\\\\janedoe,.xml")));
            Assert.Equal("Hello from the feed.", doc.GetElementsByTagName("content")[0].InnerText);
            SignedXml signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // Passing true checks only the signature against the certificate's key and skips chain
            // validation.
            Assert.True(signed.CheckSignature(john, true));
        }

        [Fact]
        public void ExtractorImportsThePfxIntoTheUsersMyStore()
        {
            X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            root.Open(OpenFlags.ReadWrite);
            // Starts from a state where the second certificate is in neither store.
            root.Remove(john);
            RemoveFromMyStore(john);
            string pfx = Path.Combine(RunDir, "D:\\\\devuserdesk\\\\JOHN DOE -encry.pfx");
            File.Move(pfx, pfx + ".away");
            try
            {
                // With the PFX moved away, the page reports the import error and nothing reaches
                // the My store.
                Assert.StartsWith("CryptUIWizImport error 2", Html(app.Get("privatekeyextractor.aspx")));
                Assert.Empty(MyStoreFiles(john));
            }
            finally
            {
                File.Move(pfx + ".away", pfx);
            }
            Assert.DoesNotContain("CryptUIWizImport error", Html(app.Get("privatekeyextractor.aspx")));
            Assert.NotEmpty(MyStoreFiles(john));
            // The import must land in the user's My store only, not in the machine Root store.
            Assert.False(InRootStore(john));
            RemoveFromMyStore(john); // the other tests find Jane Doe's alone there
        }

        static bool InRootStore(X509Certificate2 cert)
        {
            X509Store root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            root.Open(OpenFlags.ReadOnly);
            // validOnly is false, so an untrusted certificate still counts.
            return root.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count > 0;
        }

        // The certificate's files in the web server's own My store (its HOME is .web/home).
        static string[] MyStoreFiles(X509Certificate2 cert)
        {
            // Every file in the directory is loaded as a certificate and matched by thumbprint; a
            // missing directory throws.
            return Directory.GetFiles(Path.Combine(RunDir, "home", ".config", ".mono", "certs", "My"))
                .Where(file => new X509Certificate2(file).Thumbprint == cert.Thumbprint).ToArray();
        }

        static void RemoveFromMyStore(X509Certificate2 cert)
        {
            foreach (string file in MyStoreFiles(cert))
                File.Delete(file);
        }
    }
}
