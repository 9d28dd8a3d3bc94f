/*
 * Encrypts and decrypts arrays of strings with DES, using a key taken from the application's
 * settings. Lock and Unlock call Encrypt or Decrypt on each element and replace it in the caller's
 * array. Both private methods turn the key string into an 8-byte key and an 8-byte IV in the same
 * way, so text from Lock only comes back through Unlock when the configured key is the same.
 */
using System;
using System.Text;
using System.IO;
using System.Configuration;
using System.Security.Cryptography;

namespace Only
{
    public class Encryption
    {
        /// <summary>
        /// Read once per instance, when it is constructed, and passed as strKey to every Encrypt
        /// and Decrypt call.
        /// </summary>
        private string encryptionKey = ConfigurationManager.AppSettings["Only.Encryption.Key"];
        public Encryption()
        {
        }

        /// <summary>
        /// 加密函数
        /// </summary>
        /// <param name="strData">明文</param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        private string Encrypt(string strData, string strKey)
        {
            String strResult = "";

            if (strKey != "")
            {

                // Forces the key to exactly 16 characters: a key of 3 characters gets 13 X
                // characters appended, and a key of 20 characters keeps only its first 16.
                if (strKey.Length < 16)
                    strKey += "XXXXXXXXXXXXXXXX".Substring(0, 16 - strKey.Length);
                else if (strKey.Length > 16)
                    strKey = strKey.Substring(0, 16);

                // The first 8 characters become the DES key and the last 8 become the IV, so
                // changing any of the 16 characters changes the output.
                byte[] byteOne = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));
                byte[] byteTwo = Encoding.UTF8.GetBytes(strKey.Substring(strKey.Length - 8, 8));
                byte[] byteToEncrypt = Encoding.UTF8.GetBytes(strData);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(byteOne, byteTwo), CryptoStreamMode.Write);
                cStream.Write(byteToEncrypt, 0, byteToEncrypt.Length);
                cStream.FlushFinalBlock();
                // The ciphertext is returned as Base64 text, which is the format Decrypt expects.
                strResult = Convert.ToBase64String(mStream.ToArray());
            }
            else
                strResult = strData;

            return strResult;
        }
        /// <summary>
        /// 解密函数
        /// </summary>
        /// <param name="strData">密文</param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        private string Decrypt(string strData, string strKey)
        {
            String strResult = "";
            if (strKey != "")
            {

                if (strKey.Length < 16)
                    strKey += "XXXXXXXXXXXXXXXX".Substring(0, 16 - strKey.Length);
                else if (strKey.Length > 16)
                    strKey = strKey.Substring(0, 16);

                byte[] byteOne = Encoding.UTF8.GetBytes(strKey.Substring(0, 8));
                byte[] byteTwo = Encoding.UTF8.GetBytes(strKey.Substring(strKey.Length - 8, 8));
                byte[] byteToDecrypt = new byte[strData.Length];
                try
                {
                    byteToDecrypt = Convert.FromBase64String(strData);
                }
                catch
                {
                    // Input that is not valid Base64 is treated as plain text and returned
                    // unchanged.
                    strResult = strData;
                }
                // Decryption runs only if the Base64 step did not already set a result.
                if (strResult == "" )
                {
                    try
                    {
                        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                        MemoryStream mStream = new MemoryStream();
                        CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(byteOne, byteTwo), CryptoStreamMode.Write);
                        cStream.Write(byteToDecrypt, 0, byteToDecrypt.Length);
                        cStream.FlushFinalBlock();
                        Encoding encode = System.Text.Encoding.UTF8;
                        strResult = encode.GetString(mStream.ToArray());
                    }
                    catch
                    {
                        // A wrong key or damaged ciphertext makes Decrypt return an empty string
                        // instead of throwing.
                        strResult = "";
                    }

                }

            }
            else
                strResult = strData;
            return strResult;
        }
        /// <summary>
        /// 加密密码函数
        /// </summary>
        /// <param name="str">要加密的字符数组(不能为空)</param>
        /// <returns></returns>
        public string[] Lock(string[] str)
        {
            // An empty array is rejected. A null array throws at the Length check.
            if (str.Length <= 0)
                throw (new Exception("要加密的字符数据不能为空！"));

            for (int i = 0; i < str.Length; i++)
            {
                // The array is overwritten in place, so the returned array and the argument are
                // the same object.
                str[i] = Encrypt(str[i], encryptionKey);
            }

            return str;
        }
        /// <summary>
        /// 解密码函数
        /// </summary>
        /// <param name="str">要解密的字符数组(不能为空)</param>
        /// <returns></returns>
        public string[] Unlock(string[] str)
        {
            if (str.Length <= 0)
                throw (new Exception("要解密的字符数据不能为空！"));
            for (int i = 0; i < str.Length; i++)
            {
                str[i] = Decrypt(str[i], encryptionKey);
            }

            return str;
        }



    }

}
