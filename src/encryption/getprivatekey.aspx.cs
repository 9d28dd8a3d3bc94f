/*
 * Downloads an XML feed and signs it with an enveloped XML digital signature using a PFX
 * certificate. The certificate's X509 data goes into the KeyInfo. The signed document is written
 * to a local file. SignXmlDocument changes the document in place and shows the key's public
 * parameters in a text box.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
namespace encryption
{
    public partial class getprivatekey : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            // Each server click runs only when its client function returns true.
            Button2.Attributes.Add("onclick", "return doSign()");
            Button3.Attributes.Add("onclick", "return doVerify()");
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the feed are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            using (System.Net.WebClient webClient = new System.Net.WebClient())
            {
                byte[] myDataBuffer = webClient.DownloadData("http://feed-source.example/feeds/posts/default");
                // The download is decoded as UTF-8 whatever encoding the feed declares.
                xmlDoc.LoadXml(System.Text.Encoding.UTF8.GetString(myDataBuffer));
            }

            string path = "D:\\\\desktopbkp\\\\JOHN DOE -encry.pfx";

            X509Certificate2 cert = new X509Certificate2(System.IO.File.ReadAllBytes(path),WebConfigurationManager.AppSettings["PfxPassword"]);
            SignXmlDocument(xmlDoc, cert);
            // The signature is already appended, so the written XML includes it.
            System.IO.File.WriteAllText("C:\\\\Users\\\\devuser\\\\Desktop\\\\janedoe,.xml", xmlDoc.OuterXml);

        }
        /// <summary>
        /// The certificate must carry a private key, because SigningKey is taken from it.
        /// </summary>
        public void SignXmlDocument(XmlDocument doc, X509Certificate2 cert)
        {

            SignedXml signedXml = new SignedXml(doc); // create signed object.
            signedXml.SigningKey = cert.PrivateKey;
            // false exports only the public modulus and exponent.
            TextBox1.Text = cert.PrivateKey.ToXmlString(false);
            TextBox4.Text = cert.PublicKey.Key.ToString();
            Reference reference = new Reference();
            // An empty URI references the whole containing document.
            reference.Uri = "";
            // The enveloped transform leaves the Signature element out of the digest, so appending
            // it to the same document does not invalidate the signature.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

            signedXml.AddReference(reference);
            // Create a new KeyInfo object.
            KeyInfo keyInfo = new KeyInfo();
            // Load the X509Certificate into the KeyInfo.
            keyInfo.AddClause(new KeyInfoX509Data(cert));

            // Attach the KeyInfo to the SignedXml object.
            signedXml.KeyInfo = keyInfo;

            // Compute the signature.
            signedXml.ComputeSignature();
            // GetXml returns the signature element, built after ComputeSignature has filled it.
            XmlElement xmldigitalSignature = signedXml.GetXml();
            // ImportNode copies the element into this document so AppendChild accepts it.
            doc.DocumentElement.AppendChild(doc.ImportNode(xmldigitalSignature, true));
        }

        protected void Button2_Click(object sender, EventArgs e)
        {

        }
    }
}
