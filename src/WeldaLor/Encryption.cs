/*
 * Declares the message vocabulary and key shapes for an RSA-based exchange: opcodes for public-key
 * request and reply, cipher-key setup, security control and encrypted messages, identifiers for
 * the fields carried in them, and structures holding RSA key components.
 */
namespace WeldaLor
{
    public delegate void TDataSentEvent(byte[] data);
    public delegate void TMessageReceivedEvent(string msg);

    public enum TOpCode : int
    {
        OC_PUBKEY_REQUEST = 100,
        OC_PUBKEY_REPLY = 101,

        OC_CIPHERKEY_SET = 110,
        OC_CIPHERKEY_OK = 111,

        OC_SECURITY_OFF = 112,
        OC_STATUS_CHECK = 113,

        OC_ENCRYPTED_MSG = 120
    }

    public enum TFileID : int
    {
        FID_PUBKEY_N = 10,
        FID_PUBKEY_E = 11,

        FID_CIPHER_ID = 20,
        FID_ENCRYPTED_CIPHERKEY = 21,
        FID_ENCRYPTED_MSG = 22,

        FID_CIPHERKEY_READY = 30,
        FID_CIPHERKEY_VALUE = 31
    }

    public struct TRSAPrivateKey
    {
        public BigInteger p;
        public BigInteger q;
        public BigInteger dp;
        public BigInteger dq;
    }

    public struct TRSAPublicKey
    {
        public BigInteger n;
        public BigInteger e;
    }
}
