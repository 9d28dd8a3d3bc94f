// Stand-in for the server that WeldaLorHook talks to: a small working replacement of the other
// side of the protocol, for the library's example and the tests. It has an RSA key of its own,
// takes the DES key the hook sends, decrypts each message and answers with an encrypted echo
// (plain text both ways after SecurityOff).
// No transport: Receive takes the bytes a hook sent and returns the bytes to hand back to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WeldaLor;

namespace WeldaLorStub
{
    public class WeldaLorServer
    {
        private readonly RSAParameters FKey;
        private byte[] FDESKey;

        public Encoding TextEncoding = Encoding.GetEncoding(950);
        public string CipherName;
        public readonly List<string> Received = new List<string>();

        public WeldaLorServer()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                FKey = rsa.ExportParameters(true);
        }

        // Handles every whole packet in data and returns the answers, one after another.
        public byte[] Receive(byte[] data)
        {
            MemoryStream answers = new MemoryStream();
            int offset = 0;
            while (data.Length - offset >= 6 && data[offset] == 0)
            {
                int headerSize = data[offset + 1];
                int bodySize = ReadInt(data, offset + 2, 4);
                Dictionary<int, byte[]> fields = ReadFields(data, offset + headerSize, bodySize);
                byte[] answer = Answer(ReadInt(data, offset + 6, 2), fields);
                answers.Write(answer, 0, answer.Length);
                offset += headerSize + bodySize;
            }
            return answers.ToArray();
        }

        private byte[] Answer(int opCode, Dictionary<int, byte[]> fields)
        {
            switch ((TOpCode)opCode)
            {
                case TOpCode.OC_PUBKEY_REQUEST:
                    return Packet(TOpCode.OC_PUBKEY_REPLY, (int)TFileID.FID_PUBKEY_N, FKey.Modulus, (int)TFileID.FID_PUBKEY_E, FKey.Exponent);
                case TOpCode.OC_CIPHERKEY_SET:
                    CipherName = Encoding.GetEncoding(950).GetString(fields[(int)TFileID.FID_CIPHER_ID]);
                    FDESKey = new WeldaLorHook("BIG5").RSADecrypt(fields[(int)TFileID.FID_ENCRYPTED_CIPHERKEY], 0,
                        new BigInteger(FKey.Modulus), new BigInteger(FKey.DP), new BigInteger(FKey.DQ),
                        new BigInteger(FKey.P), new BigInteger(FKey.Q));
                    return Packet(TOpCode.OC_CIPHERKEY_OK);
                case TOpCode.OC_ENCRYPTED_MSG:
                    byte[] plain = FDESKey == null ? fields[(int)TFileID.FID_ENCRYPTED_MSG]
                        : new TDESKey().DecryptStr(fields[(int)TFileID.FID_ENCRYPTED_MSG], Key());
                    string text = TextEncoding.GetString(plain).TrimEnd('\0');
                    Received.Add(text);
                    return EncryptedMessage("echo: " + text);
            }
            return new byte[0];
        }

        // An OC_ENCRYPTED_MSG with text, padded with spaces to whole DES blocks; plain after SecurityOff.
        public byte[] EncryptedMessage(string text)
        {
            byte[] plain = TextEncoding.GetBytes(text);
            int length = plain.Length;
            Array.Resize(ref plain, (length + 7) / 8 * 8);
            for (int i = length; i < plain.Length; i++)
                plain[i] = (byte)' ';
            return Packet(TOpCode.OC_ENCRYPTED_MSG, (int)TFileID.FID_ENCRYPTED_MSG,
                FDESKey == null ? plain : new TDESKey().EncryptStr(plain, Key()));
        }

        public byte[] SecurityOff()
        {
            FDESKey = null;
            return Packet(TOpCode.OC_SECURITY_OFF);
        }

        private long Key()
        {
            return TDESKey.makeLong(FDESKey, 0, FDESKey.Length);
        }

        // Frame: 0, header size, body size (4 bytes); header: opcode (2), tag width 2, length width 2;
        // body: tag (2), length (2), value for each field. All integers big-endian.
        private static byte[] Packet(TOpCode opCode, params object[] tagsAndValues)
        {
            MemoryStream body = new MemoryStream();
            for (int i = 0; i < tagsAndValues.Length; i += 2)
            {
                byte[] value = (byte[])tagsAndValues[i + 1];
                WriteInt(body, (int)tagsAndValues[i], 2);
                WriteInt(body, value.Length, 2);
                body.Write(value, 0, value.Length);
            }
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(0);
            packet.WriteByte(10);
            WriteInt(packet, (int)body.Length, 4);
            WriteInt(packet, (int)opCode, 2);
            packet.WriteByte(2);
            packet.WriteByte(2);
            body.WriteTo(packet);
            return packet.ToArray();
        }

        private static Dictionary<int, byte[]> ReadFields(byte[] data, int offset, int size)
        {
            Dictionary<int, byte[]> fields = new Dictionary<int, byte[]>();
            for (int i = offset; i + 4 <= offset + size;)
            {
                byte[] value = new byte[ReadInt(data, i + 2, 2)];
                Buffer.BlockCopy(data, i + 4, value, 0, value.Length);
                fields[ReadInt(data, i, 2)] = value;
                i += 4 + value.Length;
            }
            return fields;
        }

        private static int ReadInt(byte[] data, int offset, int size)
        {
            int result = 0;
            for (int i = 0; i < size; i++)
                result = (result << 8) | data[offset + i];
            return result;
        }

        private static void WriteInt(Stream stream, int value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                stream.WriteByte((byte)(value >> (8 * i)));
        }
    }
}
