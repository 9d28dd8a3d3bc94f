/*
 * Drives WeldaLorHook against the in-process WeldaLorServer stub. The hook's outgoing packets
 * collect in sent and its decoded messages in received, and the tests move packets by hand or
 * through Pump. They check the key exchange that comes before encrypted messages, text encodings,
 * the restart after SecurityOff, reassembly of split or joined packets, and the RSA,
 * byte-conversion and TLV helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Tlv;
using WeldaLor;
using WeldaLorStub;
using Xunit;

namespace Security.Tests
{
    public class HookTests
    {
        readonly WeldaLorServer server = new WeldaLorServer();
        readonly List<byte[]> sent = new List<byte[]>();
        readonly List<string> received = new List<string>();
        readonly WeldaLorHook hook;

        public HookTests() : this("BIG5") { }

        /// <summary>
        /// Private, so that a test can build a second fixture with another encoding; xUnit uses the
        /// public constructor, which passes BIG5.
        /// </summary>
        HookTests(string encodingName)
        {
            hook = new WeldaLorHook(encodingName);
            hook.OnDataSent = data => sent.Add(data);
            hook.OnMessageReceived = msg => received.Add(msg);
        }

        // Hands what the hook sent to the server and the answers back, until nothing is left.
        void Pump()
        {
            // Each answer can make the hook send again, so the list is drained from the front
            // until a reply adds nothing.
            while (sent.Count > 0)
            {
                byte[] data = sent[0];
                sent.RemoveAt(0);
                hook.ReceiveData(server.Receive(data));
            }
        }

        /// <summary>
        /// The opcode is bytes 6 and 7, big-endian, which is where SetId(120) lands in the TLV
        /// header test.
        /// </summary>
        static int OpCode(byte[] packet) => (packet[6] << 8) | packet[7];

        [Fact]
        public void MessageIsHeldUntilTheKeyExchangeThenSentEncrypted()
        {
            hook.SendMessage("hello 中文");
            // Sending before any key exists starts the exchange with a 100 request and holds the
            // text back.
            Assert.Equal(100, OpCode(sent.Single()));
            byte[] request = sent[0];
            sent.Clear();
            hook.ReceiveData(server.Receive(request));
            // The server's reply draws out the 110 cipher-key packet, and the reply to that
            // releases the held message as 120.
            Assert.Equal(110, OpCode(sent.Single()));
            byte[] cipherKey = sent[0];
            sent.Clear();
            hook.ReceiveData(server.Receive(cipherKey));
            Assert.Equal("DES", server.CipherName);
            byte[] message = sent.Single();
            Assert.Equal(120, OpCode(message));
            // The plain ASCII word must not appear anywhere in the wire bytes.
            Assert.DoesNotContain("hello", Encoding.ASCII.GetString(message));
            Pump();
            Assert.Equal(new[] { "hello 中文" }, server.Received);
            Assert.Equal(new[] { "echo: hello 中文" }, received);
        }

        [Fact]
        public void ServerMessagesAreDecodedAsGB18030WhenTheHookIsNamedSo()
        {
            HookTests gb = new HookTests("GB18030");
            // Both ends must use the same encoding for the simplified Chinese text to survive the
            // round trip.
            gb.server.TextEncoding = Encoding.GetEncoding("GB18030");
            gb.hook.SendMessage("简体中文");
            gb.Pump();
            Assert.Equal(new[] { "简体中文" }, gb.server.Received);
            Assert.Equal(new[] { "echo: 简体中文" }, gb.received);
        }

        [Fact]
        public void SecurityOffStopsEncryption()
        {
            hook.SendMessage("one");
            Pump();
            Thread.Sleep(50); // well within the default interval, so the key is kept
            hook.SendMessage("two");
            Assert.Equal(120, OpCode(sent.Single()));
            Pump();
            // After SecurityOff, the next message starts a new exchange with 100 instead of going
            // out as 120.
            hook.ReceiveData(server.SecurityOff());
            hook.SendMessage("three");
            Assert.Equal(100, OpCode(sent.Single()));
            sent.Clear();
            // The cleared request is never answered, so this second SecurityOff must itself put
            // packets in sent; otherwise Pump would have nothing to deliver three with.
            hook.ReceiveData(server.SecurityOff());
            Pump();
            Assert.Equal("three", server.Received.Last());
            Assert.Equal("echo: three", received.Last());
        }

        [Fact]
        public void SplitAndJoinedPacketsAreEachHandledOnce()
        {
            hook.SendMessage("start");
            Pump();
            received.Clear();
            // Fed one byte at a time, the message must still be reported exactly once, and the
            // joined pair that follows must yield two separate messages in order.
            foreach (byte b in server.EncryptedMessage("split"))
                hook.ReceiveData(new[] { b });
            hook.ReceiveData(server.EncryptedMessage("a").Concat(server.EncryptedMessage("b")).ToArray());
            Assert.Equal(new[] { "split", "a", "b" }, received);
        }

        [Fact]
        public void RsaDecryptGivesBackWhatRsaEncryptEncrypted()
        {
            RSAParameters key;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                key = rsa.ExportParameters(true);
            // A leading zero may not survive the round trip, so the check compares makeLong
            // values, which ignore leading zeros.
            byte[] source = { 0, 0x80, 1, 2, 0xff, 3, 4, 5 };
            // RSAParameters arrays are unsigned big-endian, which is the layout the WeldaLor
            // BigInteger byte constructor reads.
            byte[] encrypted = hook.RSAEncrypt(source, new BigInteger(key.Exponent), new BigInteger(key.Modulus));
            byte[] decrypted = hook.RSADecrypt(encrypted, 0, new BigInteger(key.Modulus), new BigInteger(key.DP),
                new BigInteger(key.DQ), new BigInteger(key.P), new BigInteger(key.Q));
            Assert.Equal(TDESKey.makeLong(source, 0, 8), TDESKey.makeLong(decrypted, 0, decrypted.Length));
            // 200 bytes exceed the 128-byte modulus of a 1024-bit key, and they must come back
            // byte for byte.
            byte[] longSource = Enumerable.Range(1, 200).Select(i => (byte)i).ToArray();
            encrypted = hook.RSAEncrypt(longSource, new BigInteger(key.Exponent), new BigInteger(key.Modulus));
            Assert.Equal(longSource, hook.RSADecrypt(encrypted, 0, new BigInteger(key.Modulus), new BigInteger(key.DP),
                new BigInteger(key.DQ), new BigInteger(key.P), new BigInteger(key.Q)));
        }

        [Fact]
        public void ByteConvertKeepsOneByteACharacter()
        {
            // One byte per character: U+00E9 becomes 0xE9, and 0xE9 reads back as U+00E9.
            Assert.Equal(new byte[] { 0x41, 0xe9 }, TByteConvert.StringToByte("A\u00e9"));
            Assert.Equal(new byte[] { 0x41, 0xe9 }, TByteConvert.CharsToByte(new[] { 'A', '\u00e9' }));
            Assert.Equal("A\u00e9", TByteConvert.ByteToString(new byte[] { 0x41, 0xe9 }));
        }

        [Fact]
        public void TlvHeaderSettersWriteBigEndianInPlace()
        {
            TlvMessage msg = new TlvMessage(1);
            msg.SetId(120);
            msg.SetTagWidth(1);
            msg.SetLengthWidth(1);
            msg.SetBytes(22, new byte[] { 9 });
            // With widths of 1, tag 22, length 1 and value 9 form the last three bytes, and 120
            // sits big-endian in bytes 6 and 7.
            Assert.Equal(new byte[] { 0, 10, 0, 0, 0, 3, 0, 120, 1, 1, 22, 1, 9 }, msg.GetByteArray());
            TlvMessage parsed = new TlvMessage(msg.GetByteArray());
            Assert.Equal(120, parsed.GetId());
            Assert.Equal(new byte[] { 9 }, parsed.GetValue(22));
        }

        [Fact]
        public void BinaryMessageReadsTheWireLayoutFromText()
        {
            byte[] wire = { 0, 8, 0, 0, 0, 2, 0x68, 0x69, 0x61, 0x62 };
            // Code page 950 is Big5. These bytes are all ASCII, so the text maps back to the same
            // bytes, and Header and Body print as hyphen-separated hex.
            LANRORABinaryMsg msg = new LANRORABinaryMsg(Encoding.GetEncoding(950).GetString(wire));
            Assert.Equal("68-69", msg.Header);
            Assert.Equal("61-62", msg.Body);
            Assert.Equal(wire, msg.AsBuffer());
        }
    }
}
