/*
 * Builds a certificate chain for each certificate in the current user's personal store with online
 * revocation checking, then shows the build result and any chain status flags. Each pass
 * overwrites the same text box and label, so only the last certificate's values remain visible.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
namespace encryption
{
    public partial class Revocation : System.Web.UI.Page
    {


        protected void Page_Load(object sender, EventArgs e)

        {
            // The server handler runs only if the client Encrypt() function returns true.
            btnCertificate.Attributes.Add("onclick", "return Encrypt()");
        }

        protected void btnCertificate_Click(object sender, EventArgs e)
        {
            X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            my.Open(OpenFlags.ReadOnly);

            foreach (X509Certificate2 cert in my.Certificates)
            {
                txt9.Text = cert.Thumbprint;

              X509Certificate2 cert2 = new X509Certificate2(cert);
                // true selects the machine chain context rather than the user's.
                X509Chain ch = new X509Chain(true);
                // Revocation is checked for every certificate in the chain, not only the end
                // certificate.
                ch.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                ch.ChainPolicy.RevocationMode = X509RevocationMode.Online;
               

                // Each online revocation fetch may wait up to 30 seconds, so a large store can
                // make the click slow.
                ch.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 30);
                // An unknown revocation status at any level does not fail the build; an actual
                // revoked status still does.
                ch.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreCtlNotTimeValid | X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;

                ch.ChainPolicy.VerificationTime = DateTime.Now;

                // Build returns true or false, and that becomes the text "True" or "False",
                // followed by each status flag.
                string showVerify = ch.Build(cert2).ToString();

                for (int i = 0; i < ch.ChainStatus.Length; i++)
                {
                    showVerify += " " + ch.ChainStatus[i].Status.ToString();
                }

                lbl1.Text = showVerify;
            }
            // Reached only when no exception occurs inside the loop.
            my.Close();
        }
    }
}
