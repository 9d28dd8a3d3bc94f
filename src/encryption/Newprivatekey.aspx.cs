/*
 * Demonstrates RSA encryption with a certificate loaded from a password-protected PFX file, whose
 * password is read from the PfxPassword app setting. On load the page shows the certificate's key
 * material and attaches client-side script to two buttons. X509_Encrypt and X509_Decrypt are a
 * matched pair. The first splits UTF-32 text into OAEP-sized chunks, encrypts and byte-reverses
 * each, and joins their Base64 forms. The second recovers the fixed Base64 length of one block
 * from the key size and undoes each step. Button1_Click1 runs one round trip, and the other
 * handlers exercise raw RSACryptoServiceProvider calls on the text boxes' contents.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Configuration;
namespace encryption
{
    public partial class Newprivatekey :System.Web.UI.Page
    {
        /// <summary>
        /// Certificate file shared by Page_Load and btnverify_Click; the static methods repeat the
        /// same path in locals because a static member cannot read this instance field.
        /// </summary>
        string pfxpath = "E:\\\\Domain\\\\Zenleno\\\\JANEDOE-ENCRY.pfx";
        byte[] cipherText;

        protected void Page_Load(object sender, EventArgs e)

        {
             // Reading the bytes first and passing the configured password means a missing file or
             // a wrong password throws here, before any control is filled.
             X509Certificate2 cert = new X509Certificate2(System.IO.File.ReadAllBytes(pfxpath), WebConfigurationManager.AppSettings["PfxPassword"]);

            // The cast succeeds only when the certificate's private key is exposed as an
            // RSACryptoServiceProvider; any other key type throws InvalidCastException.
            RSACryptoServiceProvider crypt = (RSACryptoServiceProvider)cert.PrivateKey;
            crypt.PersistKeyInCsp = true;
            // ToXmlString(false) exports only the modulus and exponent, so this box receives
            // public parameters in RSAKeyValue XML.
            txtprivatekey.Text = crypt.ToXmlString(false);
             // GetPublicKey returns the certificate's encoded public key bytes, shown here as
             // Base64.
             txtpublickey.Text = Convert.ToBase64String(cert.GetPublicKey());
            // A client handler that returns false cancels the postback, so the server-side click
            // runs only when the script returns true.
            btnPrvkey.Attributes.Add("onclick", "return encrypt()");
            btndecrypt.Attributes.Add("onclick", "return decrypt()");


        }

        protected void Button1_Click(object sender, EventArgs e)
        {

        }

        protected void btnverify_Click(object sender, EventArgs e)
        {
            // Decrypts with the certificate's private key, so the input must be text produced by
            // X509_Encrypt with the same certificate.
            txtdecrypted.Text = X509_Decrypt(txtencrypted.Text, pfxpath, WebConfigurationManager.AppSettings["PfxPassword"]);




        }

        /// <summary>
        /// Imports the key from the private-key box and decrypts with PKCS#1 v1.5 padding (false).
        /// Decrypt needs private parameters in that XML; with public ones only, it throws
        /// CryptographicException.
        /// </summary>
        public void decryptToBase64()

        {
            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider();
            crypt.Clear();
            crypt.FromXmlString(txtprivatekey.Text);
            byte[] r = Convert.FromBase64String(txtencrypted.Text);
            byte[] rdecrypt = crypt.Decrypt(r, false);
            // The plaintext is shown as Base64 rather than decoded, so any byte sequence can be
            // displayed.
            txtdecrypted.Text = Convert.ToBase64String(rdecrypt);
        }

        /// <summary>
        /// Performs the same import and decryption as decryptToBase64, but the decrypted bytes are
        /// not stored, so only a failure is observable, as an exception.
        /// </summary>
        public void decrypt()
        {
            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider();
            crypt.Clear();
            crypt.FromXmlString(txtprivatekey.Text);
            byte[] r = Convert.FromBase64String(txtencrypted.Text);

            crypt.Decrypt(r, false);
            RSACryptoServiceProvider crypt2 = new RSACryptoServiceProvider();

            crypt2.FromXmlString(txtprivatekey.Text);


        }
        /// <summary>
        /// Copies the raw UTF-16 code units of the string in machine byte order, two bytes per
        /// char. On little-endian hardware, "hi" becomes 68 00 69 00.
        /// </summary>
        static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Builds a public key from the text in the public-key box and returns "hi" encrypted with
        /// PKCS#1 v1.5 padding.
        /// </summary>
        public byte[] encrypt()

         {




            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider();
            // The box's own text is replaced by the wrapped XML, so each call wraps the previous
            // value again.
            txtpublickey.Text = "<RSAKeyValue><Modulus>" + txtpublickey.Text + "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            crypt.FromXmlString(txtpublickey.Text);


            UnicodeEncoding converter = new UnicodeEncoding();
                   
            // UnicodeEncoding is UTF-16 little-endian, so "hi" yields 4 bytes.
            byte[] t= converter.GetBytes("hi");


                // The ciphertext length always equals the modulus size in bytes, whatever the
                // input length.
                byte[] encryptedBytes = crypt.Encrypt(t, false);
            return encryptedBytes;
        }
        /// <summary>
        /// Checks a signature by hashing the UTF-16 bytes of the text with SHA-1 and comparing with
        /// the public key of the certificate file. This matches only signatures made over the same
        /// encoding and hash, as Sign in the index page does.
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
        /// As a page method it must be public static, and client script can call it without a full
        /// postback.
        /// </summary>
        [WebMethod]
        public static string GetEncryptedString(string str1)
        {
            string path = "E:\\\\Domain\\\\Zenleno\\\\JANEDOE-ENCRY.pfx";
            return X509_Encrypt(str1, path, WebConfigurationManager.AppSettings["PfxPassword"]);


        }

        /// <summary>
        /// Round trip: encrypts "Hi" and immediately decrypts the result, filling both boxes with
        /// the same certificate's keys.
        /// </summary>
        protected void Button1_Click1(object sender, EventArgs e)
        {
            string path = "E:\\\\Domain\\\\Zenleno\\\\JANEDOE-ENCRY.pfx";
            txtencrypted.Text = X509_Encrypt("Hi", path, WebConfigurationManager.AppSettings["PfxPassword"]);
            txtdecrypted.Text = X509_Decrypt(txtencrypted.Text, path, WebConfigurationManager.AppSettings["PfxPassword"]);
          
               

        }
        /// <summary>
        /// A null input returns null without touching the certificate. Each chunk becomes one RSA
        /// block, so the output is a sequence of equal-length Base64 segments that X509_Decrypt
        /// splits apart by length alone.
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

                    // OAEP with SHA-1 uses 42 bytes of padding (two 20-byte hashes plus 2). A
                    // 2048-bit key gives 256 - 42 = 214 plaintext bytes per block.
                    int chunkSize = (rsa.KeySize / 8) - 42;

                    // UTF-32 takes 4 bytes per char, so "Hi" becomes 8 bytes.
                    byte[] plainData = Encoding.UTF32.GetBytes(inputString);
                    int plainDataSize = plainData.Length;
                    // Integer division. 8 bytes with chunk 214 gives lim 0, so the loop runs once
                    // with one 8-byte chunk. An empty string gives one empty chunk, which is still
                    // encrypted.
                    int lim = plainDataSize / chunkSize;

                    StringBuilder encryptedData = new StringBuilder();
                    // The bound is inclusive so a trailing partial chunk is encrypted. When the
                    // length is an exact multiple, for example 428 bytes, the last pass has 0
                    // bytes and adds a block that decrypts to nothing.
                    for (int i = 0; i <= lim; i++)
                    {
                        // Create partial text
                        byte[] text = new byte[plainDataSize - (chunkSize * i) > chunkSize ? chunkSize : plainDataSize - (chunkSize * i)];
                        // Copies up to chunkSize bytes starting at offset chunkSize*i.
                        System.Buffer.BlockCopy(plainData, chunkSize * i, text, 0, text.Length);

                        // Encrypt partial text
                        byte[] encryptedBytes = rsa.Encrypt(text, true); // True for OAEP. False for PKCS#1

                        // Reverse order of Encrypted bytes. For better decryption
                        Array.Reverse(encryptedBytes);
                        // Each block is exactly keysize/8 bytes, so every Base64 piece has the
                        // same length. For 256 bytes that is 344 characters, including padding.
                        encryptedData.Append(Convert.ToBase64String(encryptedBytes));
                    }
                    return encryptedData.ToString();
                }
                catch (Exception ex)
                {
                    // Callers receive a SystemException carrying only the message; the original
                    // exception type and stack trace are not passed on.
                    throw new System.SystemException(ex.Message);
                }
                finally
                {
                    // Runs on both success and failure, releasing the certificate after the key
                    // has been used.
                    x509Cert.Dispose();
                }
            }
        }
        
      /// <summary>
      /// A null input returns null. Otherwise the string must be a concatenation of whole Base64
      /// blocks from X509_Encrypt with the same certificate.
      /// </summary>
      public string  X509_Decrypt(string inputString, string pathToCertFile, string password)
        {
            if (inputString == null)
                return null;
            else
            {
                // Get X509 Certificate
                X509Certificate2 x509Cert = new X509Certificate2(pathToCertFile, password, X509KeyStorageFlags.MachineKeySet);

                try
                {
                    // Get Private Key as RSA
                    RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)x509Cert.PrivateKey;

                    // Find chunk size
                    int keySize = rsa.KeySize;
                    // Base64 length of one block: ceil(bytes/3)*4. For a 2048-bit key, 256 % 3 =
                    // 1, so 85*4 + 4 = 344, matching the encrypt side.
                    int chunkSize = (((keySize / 8) % 3 != 0) ? (((keySize / 8) / 3) * 4) + 4 : ((keySize / 8) / 3) * 4);

                    // Integer division, so trailing characters shorter than one block are ignored.
                    int lim = inputString.Length / chunkSize;

                    // Breake string into chunks. 
                    // Because Base64 decoder break (ignore) special character, such as '='. Decryption fails.
                    ArrayList decryptedData = new ArrayList();
                    // The bound is exclusive here, unlike the encryptor, because every encrypted
                    // piece is a complete block.
                    for (int i = 0; i < lim; i++)
                    {
                        // Get the chunk
                        byte[] encryptedBytes = Convert.FromBase64String(inputString.Substring(chunkSize * i, chunkSize));

                        // Reverse order of encrypted bytes. Due to Encrypting in the revese order for better decription.
                        Array.Reverse(encryptedBytes);
                        // Each block is reversed back to its original order before decrypting, and
                        // the padding mode must match the OAEP used by X509_Encrypt.
                        decryptedData.AddRange(rsa.Decrypt(encryptedBytes, true));  // True for OAEP. False for PKCS#1.
                    }

                    // Finally get decrypted bytes
                    byte[] decryptedDataFinal = decryptedData.ToArray(Type.GetType("System.Byte")) as byte[];

                    // Chunks are joined before decoding, so a 4-byte UTF-32 character split across
                    // a 214-byte chunk boundary is restored intact.
                    return Encoding.UTF32.GetString(decryptedDataFinal);
                }
                catch (Exception ex)
                {
                    // Only the message is kept, as in X509_Encrypt.
                    throw new System.SystemException(ex.Message);
                }
                finally
                {
                    x509Cert.Dispose();
                }
            }
        }
        protected void Button2_Click(object sender, EventArgs e)
        {
 
        }

        /// <summary>
        /// Convenience overload with a 512-bit key size.
        /// </summary>
        private RSACryptoServiceProvider GetNewRsaProvider()
        {
            return GetNewRsaProvider(512);
        }

        private RSACryptoServiceProvider GetNewRsaProvider(int dwKeySize)
        {
            // Generate a new RSA key

            CspParameters cp = new CspParameters();
            // Places the key container in the machine store instead of the user's profile.
            cp.Flags = CspProviderFlags.UseMachineKeyStore; // Store in the machine store instead of the current user store

            return new RSACryptoServiceProvider(dwKeySize, cp);
        }

        /// <summary>
        /// Encrypts "plain text" with OAEP using only the public half of an embedded key pair and
        /// shows the Base64 ciphertext.
        /// </summary>
        protected void btndecrypt0_Click(object sender, EventArgs e)
        {



            string Data = "plain text";

            bool DoOAEPPadding = true;

            //provide plain text key as xml string
            string PlainTextKey = @"<RSAKeyValue><Modulus>hu9CiOAPLLTP05Jn/M4lP3BjEY6fIrrxxkZWID4bOLp9rBi5Ys+mq0Q2zFU6HF0EaCoDWMYq4uF9fxH+GlIudvzk4usCWxIij3e59o4l+sp7BNk/yvVGwkqtrfWljASeExY5kEnDG2EMaF4Nx51aYdeCe7mg1kTj1+PlG+1WWD8=</Modulus><Exponent>AQAB</Exponent><P>tiub+0GYrMiSNQwQrnDi9MQcOq/uPT1Zg8l/r+3ZPEviot/sYo9Gri/ebk3WzmrSqibjR/oi/RG9kiuur8E4VQ==</P><Q>vZ7i5ep3H3qDetnt9icnoaaWNlIehRv8X8RifqHXPI/gNixIz+9R4Zynog1lqtZTNtdWjoPworxC4mRLQbQyQw==</Q><DP>r9PBlq5GhSaF78t4YlY0yFhsgryB7vvC5W9b3dttHESGN/x3NN3jM4aiYsageNUkBfTI1BT7JlW0KlwdHCgbjQ==</DP><DQ>o0SkX40DpsIJZYUxxKmwERrr6bfJeZlAM4FXwWs+dXH4fwygYRHSMe191SWt7Wv/WJAPgkSOtMBe4qmyts8eGw==</DQ><InverseQ>Xmy6a0BLwrRk3mNHhs6UMyzSx178yq3TZggGJEQVD8f9jbyCHJ7gNx0r7fT+4mgnQpeelm4WcxAvCxOt21Hpyw==</InverseQ><D>c+/j5SNPJoR9BTaIbqjZTDbOiGlYxkiGMGyC19VFImrqTBI6R3JPrFxCETMxaOlrPezLT12Fv8crQyE8iXUPQiH5MPdazvZMW6CcuihMspSpaYTzeBbd9QRuR3LZjvf4j2ThMaE+VoBgOZu0yuTLYcAgR1RXq5KYv7CDH14CF3E=</D></RSAKeyValue>";

            //for encryption, always handle bytes...

            byte[] DataToEncrypt = System.Text.Encoding.UTF8.GetBytes(Data);



            // The provider's generated key is replaced immediately by the FromXmlString import.
            RSACryptoServiceProvider rsa = GetNewRsaProvider();

            rsa.FromXmlString(PlainTextKey);

            // false exports only the modulus and exponent.
            RSAParameters RSAKeyInfo = rsa.ExportParameters(false);

            // A fresh provider that imports just these public parameters can encrypt, but it
            // cannot decrypt.
            rsa = new RSACryptoServiceProvider();

            rsa.ImportParameters(RSAKeyInfo);
            byte[] EncryptedBytes = rsa.Encrypt(DataToEncrypt, DoOAEPPadding);

            // Base64 makes the binary ciphertext displayable. Its length equals the modulus size
            // of the embedded key.
            txtencrypted.Text = Convert.ToBase64String(EncryptedBytes);
        }
    }
}
