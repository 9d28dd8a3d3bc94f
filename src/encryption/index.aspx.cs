/*
 * Signs and verifies text with RSA and SHA-1. Sign finds a certificate with a private key in the
 * current user's personal store by a subject substring. Verify checks the result against a
 * certificate file's public key. btnSubmit_Click chains the two over the word "hello" and reports
 * the outcome through a client alert. Verification succeeds only when the file holds the same key
 * pair as the store certificate found by the subject search.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace encryption
{
    public partial class index : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // Each server click runs only when its client function returns true.
            btnCertificate.Attributes.Add("onclick", "return Encrypt()");
            btnSubmit.Attributes.Add("onclick", "return doSign()");
        }

        protected void btnCertificate_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Throws when no matching certificate with a private key exists. Also writes the
        /// certificate's public key as a hex string into prvkey1.
        /// </summary>
        public byte[] Sign(string text, string certSubject)
        {
            // Access Personal (MY) certificate store of current user

            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadOnly);

            // Find the certificate we'll use to sign         
            RSACryptoServiceProvider csp = null;
            foreach (X509Certificate2 cert in my.Certificates)
            {
                // Case-sensitive substring match on the subject. An empty subject never matches,
                // and the first match wins because of the break.
                if (certSubject != "" && cert.Subject.Contains(certSubject) && cert.HasPrivateKey)
                {
                    // We found it.
                    // Get its associated CSP and private key
                    csp = (RSACryptoServiceProvider)cert.PrivateKey;

                    prvkey1.Text= cert.GetPublicKeyString();

                    break;
                }
            }
            // The store is closed here, but the key taken from the certificate is still used
            // below.
            my.Close();

            if (csp == null)
                throw new Exception("No valid cert was found");

            // Hash the data
            SHA1Managed sha1 = new SHA1Managed();
            UnicodeEncoding encoding = new UnicodeEncoding();
            // UTF-16 little-endian, so "hello" gives 10 bytes; Verify must use the same encoding.
            byte[] data = encoding.GetBytes(text);
            // SHA-1 always yields a 20-byte hash.
            byte[] hash = sha1.ComputeHash(data);

            // Sign the hash
            return csp.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));
        }


        /// <summary>
        /// Hashes the UTF-16 bytes with SHA-1 and checks the signature with the public key of the
        /// certificate file, mirroring Sign.
        /// </summary>
        private static bool Verify(string text, byte[] signature, string certPath)
        {
           // Load the certificate from file
            X509Certificate2 cert = new X509Certificate2(certPath);

            // Get its associated CSP and public key

           RSACryptoServiceProvider csp = (RSACryptoServiceProvider)cert.PublicKey.Key;

           // Hash the data
           SHA1Managed sha1 = new SHA1Managed();
           UnicodeEncoding encoding = new UnicodeEncoding();
           byte[] data = encoding.GetBytes(text);
           byte[] hash = sha1.ComputeHash(data);

            // Verify the signature with the hash
            return csp.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), signature);
        }

        /// <summary>
        /// Signs "hello" with the certificate whose subject contains the text in txt9, then
        /// verifies the signature against a certificate file. Sign throws if no certificate
        /// matches.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)

        {
            // sign the text with privatekey certificate
            // like A1234567890B

            byte[] signature = Sign("hello", txt9.Text);
            // send the signature to recipient for verification 

            // recipient verifies signatures
            bool result = Verify("hello", signature, @"C:\Users\devuser\Desktop\richardroe.cer");
            // The script blocks already include their script tags, so addScriptTags is false.
            if (result)
            {
                ScriptManager.RegisterClientScriptBlock(txt9, txt9.GetType(), "Alert", "<script>alert('Certificate  validated')</script>", false);
            }
            else
            {
                ScriptManager.RegisterClientScriptBlock(txt9, txt9.GetType(), "Alert", "<script>alert('Certificate not validated')</script>", false);
            }

        }

        /// <summary>
        /// Signs only for its side effect of filling prvkey1; the signature bytes are not kept.
        /// </summary>
        protected void btnprv_Click(object sender, EventArgs e)
        {
            Sign("hello", txt9.Text);

        }
    }
}
