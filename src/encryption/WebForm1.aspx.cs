/*
 * Exposes a page method that returns "Hi" encrypted with the certificate in a password-protected
 * PFX file. It uses the chunked OAEP scheme whose output X509_Decrypt in Newprivatekey reverses.
 * The password comes from the PfxPassword app setting.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Configuration;
using System.Text;

namespace encryption
{
    public partial class WebForm1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            


        }
        /// <summary>
        /// Page methods must be public static; this one ignores any client input and always
        /// encrypts the fixed text "Hi".
        /// </summary>
        [WebMethod]
        public static string GetEncryptedString()
        {
            string path = "E:\\\\Domain\\\\Zenleno\\\\JANEDOE-ENCRY.pfx";
            return X509_Encrypt("Hi", path, WebConfigurationManager.AppSettings["PfxPassword"]);


        }
        /// <summary>
        /// A null input returns null. Each chunk of UTF-32 bytes is OAEP-encrypted, byte-reversed
        /// and Base64-encoded, and the pieces are joined with no separator.
        /// </summary>
        public static string X509_Encrypt(string inputString, string pathToCertFile, string password)
        {
            if (inputString == null)
                return null;
            else
            {
                // Get X509 certificate
                X509Certificate2 x509Cert = new X509Certificate2(pathToCertFile, password, X509KeyStorageFlags.MachineKeySet);

                try
                {
                    // Get public key as a RSA
                    RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)x509Cert.PublicKey.Key;

                    // A block holds the key size in bytes minus 42 bytes of OAEP-SHA1 overhead. A
                    // 2048-bit key gives 214 bytes.
                    int chunkSize = (rsa.KeySize / 8) - 42;

                    byte[] plainData = Encoding.UTF32.GetBytes(inputString);
                    int plainDataSize = plainData.Length;
                    int lim = plainDataSize / chunkSize;

                    StringBuilder encryptedData = new StringBuilder();
                    // The inclusive bound encrypts the trailing partial chunk, including an empty
                    // one when the length divides exactly.
                    for (int i = 0; i <= lim; i++)
                    {
                        // Create partial text
                        byte[] text = new byte[plainDataSize - (chunkSize * i) > chunkSize ? chunkSize : plainDataSize - (chunkSize * i)];
                        System.Buffer.BlockCopy(plainData, chunkSize * i, text, 0, text.Length);

                        // Encrypt partial text
                        byte[] encryptedBytes = rsa.Encrypt(text, true); // True for OAEP. False for PKCS#1

                        // Reverse order of Encrypted bytes. For better decryption
                        Array.Reverse(encryptedBytes);
                        // Equal-length pieces let the decryptor split the string by length alone.
                        encryptedData.Append(Convert.ToBase64String(encryptedBytes));
                    }
                    return encryptedData.ToString();
                }
                catch (Exception ex)
                {
                    // The wrapper keeps only the message of the original exception.
                    throw new System.SystemException(ex.Message);
                }
                finally
                {
                    x509Cert.Dispose();
                }
            }
        }
    }
}
