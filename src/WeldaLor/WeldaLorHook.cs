/*
 * Wraps application messages in TlvMessage packets and runs a key exchange before encrypting them.
 * SendMessage queues text and requests a public key while no key is active or the last exchange is
 * older than Interval. ReceiveData rebuilds packets, answers the key reply with a random key under
 * RSA, and on confirmation activates that key and flushes the queue. Bytes leave only through
 * OnDataSent and text arrives through OnMessageReceived; FEncryption, FPubKeyRequesting and both
 * key fields carry handshake state between calls.
 */
using System;
using Tlv;
// --------------------------------------------------------------------------------------------------------
namespace WeldaLor
{
	/// <summary>
	/// OMS 加密 Hook
	/// </summary>
	public class WeldaLorHook
	{
		private TSendOutBuffer FSendOutBuffer;     // 欲存放欲傳給client端的資料(等encrypt動作時，由同步監聽機制通知 Start_Encryption() 再行發送資料)
		private TDataBuffer FDataBuffer;		
		//--------------------------------------------------------------------
		private string FEncodingName;
		private DateTime FLastEncryptionTime;		// 加密協議上次執行時間
		private TimeSpan FInterval;					// 執行加密協議的 TimeSpan
		private byte[] FEncryptKey;					// 尚未執行同步化的加密金鑰
		private byte[] FCipherKey;					// 已完成同步化的加密金鑰
		//--------------------------------------------------------------------
		protected TRSAPublicKey FRSAPublicKey;
		protected TRSAPrivateKey FRSAPrivateKey;
		//--------------------------------------------------------------------		
		private TDESKey FDESKey;
		private Boolean FEncryption;				//於加密時，顯示加密訊息代表加密完成
		private Boolean FPubKeyRequesting;		// 加密時，送訊息間的同步化
		public TMessageReceivedEvent OnMessageReceived;
		public TDataSentEvent OnDataSent;
		
		
		//--------------------------------------------------------------------
		public TimeSpan Interval
		{
			set { FInterval = value; }
			get { return FInterval; }
		}

		//--------------------------------------------------------------------
		public WeldaLorHook(string EncodingName)
		{
			FSendOutBuffer = new TSendOutBuffer();
			FDataBuffer = new TDataBuffer();
			
			FEncodingName = "BIG5";//default Character Encoding
			FLastEncryptionTime = DateTime.MinValue;
			// By default, a message sent more than 30 seconds after the last completed exchange
			// starts a new one.
			FInterval = TimeSpan.FromMilliseconds(30000);
			FRSAPublicKey = new TRSAPublicKey();
			FRSAPrivateKey = new TRSAPrivateKey();
			
			FDESKey = new TDESKey();
			FEncodingName = EncodingName;
		}

		public void SendMessage(string msg)
        {
            //驗證是否需要加密送出
			byte[] data;
            // Any name other than GB18030 (case-insensitive) falls back to code page 950 when
            // encoding.
            if (FEncodingName.ToUpper() == "GB18030")
                data = System.Text.Encoding.GetEncoding("GB18030").GetBytes(msg);
            else
                data = System.Text.Encoding.GetEncoding(950).GetBytes(msg);

			// Messages are queued while no key is active or it has expired. While a request is
			// outstanding, later messages only join the queue and no second request is sent.
			if ((!FEncryption) || (TimeSpan.Compare((DateTime.Now - FLastEncryptionTime), FInterval) > 0))
			{
				lock(FSendOutBuffer)
					FSendOutBuffer.Write(data, 0, data.Length);
				
				if (!FPubKeyRequesting) 
					Start_Encryption();					
			}
			else 
			{
				// 已經完成加密，直接傳送資料
				SendBuffer(data);
			}
		}

		protected void SendBuffer(byte[] msg)
		{
			byte[]	EncryptMsg;

			if (msg.Length == 0)
				return;

			//組Command (加密訊息的格式; 停止加密時送出明文)
			TlvMessage sEncryptMsg = new TlvMessage((int)TOpCode.OC_ENCRYPTED_MSG);
			// Padding to a multiple of eight bytes happens before encryption. With encryption off,
			// the bytes go out unchanged but still inside an OC_ENCRYPTED_MSG packet.
			EncryptMsg = FEncryption ? MsgEncrypt(FCipherKey, PaddingEightBytes(msg)) : msg;
			sEncryptMsg.SetBytes((int)TFileID.FID_ENCRYPTED_MSG, EncryptMsg);
			//--------------------------------------------------------------------

			if (OnDataSent != null)
			{
				OnDataSent(sEncryptMsg.GetByteArray());
			}
		}

		//待handler處理完由Communication Layer收資料後, 再交由本Function處理最後由Application State Machine Layer 調用
		public void ReceiveData(byte[] data)
		{
			if (data.Length == 0)
				return;

			byte[]		buf;
			TlvMessage sDecodeData;
			byte[]            _DecodeData;

			//加鎖
			lock(FDataBuffer)
			{
				// Incoming data may hold a partial packet or several packets, so it is appended
				// first and whole packets are then taken out one by one.
				FDataBuffer.Write(data, 0, data.Length);
			}

			//--------------------------------------
			while ((buf = FetchDataPacket()) != null)
			{
				if (buf.Length == 0)
					return;


				sDecodeData = new TlvMessage(buf);

				if (!sDecodeData.IsEmpty())
				{
					switch((TOpCode)sDecodeData.GetId())
					{
						case TOpCode.OC_PUBKEY_REPLY :
							FRSAPublicKey.e = new BigInteger(sDecodeData.GetValue((int)TFileID.FID_PUBKEY_E));
							FRSAPublicKey.n = new BigInteger(sDecodeData.GetValue((int)TFileID.FID_PUBKEY_N));
							// 發送加密金鑰
							Send_XCKEY();
							break;
						case TOpCode.OC_CIPHERKEY_OK :
							// The pending key becomes the active key only after the peer confirms
							// it. Queued messages are then sent encrypted and the expiry timer
							// restarts.
							FCipherKey = FEncryptKey;
							FEncryptKey = new byte[0];
							FEncryption = true;					
							FPubKeyRequesting = false;	
							
							//將送出訊息交易加密
							SendOutBuffer();
							FLastEncryptionTime = System.DateTime.Now;
							break;
						case TOpCode.OC_ENCRYPTED_MSG :
							_DecodeData = sDecodeData.GetValue((int)TFileID.FID_ENCRYPTED_MSG);
							// Uses the active key, or the pending key while a request is
							// outstanding; otherwise the bytes pass through as plain text.
							if (FEncryption)
								_DecodeData = MsgDecrypt(FCipherKey, _DecodeData);
							else 
								if (FPubKeyRequesting)			
								_DecodeData = MsgDecrypt(FEncryptKey, _DecodeData);
							//透過Event對Application的程式發送
							if (OnMessageReceived != null)
							{
                                if (FEncodingName.ToUpper() == "GB18030")
                                    OnMessageReceived(System.Text.Encoding.GetEncoding("GB18030").GetString(_DecodeData).Trim());
                                else
                                    OnMessageReceived(System.Text.Encoding.GetEncoding("BIG5").GetString(_DecodeData).Trim());
							}
							break;
						case TOpCode.OC_SECURITY_OFF :
							//停止加密(停止transaction加密)
							//加密的金鑰先清空
							FCipherKey = new byte[0];
							FEncryption = false;						
							FPubKeyRequesting = false;
							SendOutBuffer();
							break;
					}
				}
			}
		}

		private byte[] PaddingEightBytes(byte[] a)
		{
			if ((a.Length % 8) > 0)
			{
				// Rounds up to the next multiple of 8 with zero bytes: 13 bytes become 16, while
				// 16 bytes return the same array.
				byte[] temp = new byte[a.Length + (8 - (a.Length % 8))];
				Buffer.BlockCopy(a, 0, temp, 0, a.Length);
				a = temp;
			}
			return a;
		}

		private void Start_Encryption()
		{
			//--------------------------------------------------------------------
			TlvMessage sEncrypt = new TlvMessage((int)TOpCode.OC_PUBKEY_REQUEST);
			//----------------------------------------------
			if (!sEncrypt.IsEmpty())
				if (OnDataSent != null)
				{
					// The pending flag is set only when a handler exists to send the request, so
					// without OnDataSent every SendMessage call retries.
					FPubKeyRequesting = true;
					OnDataSent(sEncrypt.GetByteArray());
				}
		}

		private void Send_XCKEY()
		{
			// A fresh 8-byte random key stays in FEncryptKey until OC_CIPHERKEY_OK arrives, and is
			// sent RSA-encrypted with cipher id DES.
			FEncryptKey = BuildCipherKey();
			byte[] bEKey = RSAEncrypt(FEncryptKey, FRSAPublicKey.e, FRSAPublicKey.n);

			TlvMessage msg = new TlvMessage((int)TOpCode.OC_CIPHERKEY_SET);
			msg.SetText((int)TFileID.FID_CIPHER_ID, "DES");

			msg.SetBytes((int)TFileID.FID_ENCRYPTED_CIPHERKEY, bEKey);
			if (OnDataSent != null)
				OnDataSent(msg.GetByteArray());
		}
		
		[Obsolete]
		protected string ConvertToHexStr(byte [] buffer)
		{
			string returnstr = string.Empty;

			for (int i = 0 ; i < buffer.Length ; i++)
			{
				returnstr += string.Format("{0:x2}",buffer[i]);
			}
			return returnstr;
		}

		private byte[] BuildCipherKey()
		{
			byte[] _Keys = new byte[8];
			using (System.Security.Cryptography.RNGCryptoServiceProvider rnd = new System.Security.Cryptography.RNGCryptoServiceProvider())
				rnd.GetBytes(_Keys);

			return _Keys;
		}

		protected byte[] MsgEncrypt(byte[] CipherKey, byte[] PlainText)
		{
			return FDESKey.EncryptStr(PlainText,TDESKey.makeLong(CipherKey, 0, CipherKey.Length));
		}

		protected byte[] MsgDecrypt(byte[] CipherKey, byte[] CipherText)
		{
			return FDESKey.DecryptStr(CipherText, TDESKey.makeLong(CipherKey, 0, CipherKey.Length));
		}

		public byte[] RSAEncrypt(byte[] Source, BigInteger e, BigInteger n)
		{
			byte[] aSource = new byte[Source.Length + 1];
			aSource[0] = 7;
			Buffer.BlockCopy(Source, 0, aSource, 1, Source.Length);

			BigInteger bi = new BigInteger(aSource);
			int chunkSize = n.bitCount() - 1;
			int blockcount = bi.bitCount();
			// Splits the number into chunkSize-bit pieces starting at a negative offset, so the
			// first piece is short. With 100 bits and chunkSize 31, diff starts at 7 - 31 = -24
			// and takes offsets -24, 7, 38 and 69.
			int diff = blockcount % chunkSize;

			if (diff > 0)
				diff -= chunkSize;

			BigInteger _ret = new BigInteger(0);
			while (diff < blockcount)
			{
				BigInteger Block = bi.extract(diff, chunkSize);
				BigInteger Crypt = Block.modPow(e, n);
				// Each encrypted piece gets chunkSize + 1 bits in the output, one bit more than
				// each input piece.
				_ret = (_ret << (chunkSize + 1)) | Crypt;

				diff += chunkSize;
			}

			return _ret.getBytes();
		}

		public byte[] RSADecrypt(byte[] Source, BigInteger e, BigInteger n, BigInteger dp, BigInteger dq, BigInteger p, BigInteger q)
		{
			BigInteger bi = new BigInteger(Source);

			int chunkSize = n.bitCount();
			int blockcount = bi.bitCount();
			int diff = blockcount % chunkSize;

			if (diff > 0)
				diff -= chunkSize;

			BigInteger qInv = 0;
			BigInteger pInv = 0;

			// With e equal to zero, the private CRT parameters are used instead. qInv and pInv are
			// computed once, and each chunk is combined from its results modulo p and q.
			if (e == 0) 
			{
				qInv = q.modInverse(p) * q;
				pInv = p.modInverse(q) * p;
			}

			BigInteger _ret = new BigInteger(0);

			while (diff < blockcount)
			{
				BigInteger Chunk = bi.extract(diff, chunkSize);
				BigInteger Block;

				if (e != 0)
					Block = Chunk.modPow(e, n);
				else 
					Block = ((Chunk.modPow(dp, p) * qInv) + (Chunk.modPow(dq, q) * pInv)) % n;

				// Decrypted pieces are packed at chunkSize - 1 bits each, matching the
				// n.bitCount()-wide spacing that RSAEncrypt writes.
				_ret = (_ret << (chunkSize - 1)) | Block;

				diff += chunkSize;
			}

			BigInteger Mask = new BigInteger(1);
			Mask = (Mask << (_ret.bitCount() - 3)) -1;
			_ret = _ret & Mask;

			return _ret.getBytes();
		}

		
		private void SendOutBuffer()
		{
			byte[] Buf;
			lock(FSendOutBuffer)
			{
				// Flushes in queue order through SendBuffer, which encrypts or not according to
				// the current FEncryption, then empties the queue under the same lock.
				for (int i = 0; i < FSendOutBuffer.Count; i++)
				{
					Buf = FSendOutBuffer.GetByIndex(i);
					SendBuffer(Buf);
				}
				
				FSendOutBuffer.Clear();
			}
		}

		private byte[] FetchDataPacket()
		{
			byte[]	result = null, Header = new byte[6];
			int		RecLen, TotalLen;

			// A packet needs a 6-byte header with a zero first byte. Byte 1 gives the header
			// length and bytes 2 to 5 give the data length.
			if ((FDataBuffer.Peek(Header, 0, 6) >= 6)
				&& (Header[0] == 0))
			{
				RecLen = TlvBase.BytesToInt(Header, 1, 1);  // hdr length
				TotalLen = TlvBase.BytesToInt(Header, 2, 4); //data length

				// Nothing is consumed until the whole packet is buffered: with RecLen 6 and
				// TotalLen 20, 26 bytes must be present. Otherwise null ends the ReceiveData loop
				// until more data arrives.
				if ((RecLen >= 6) &&
					(FDataBuffer.Size >= (RecLen + TotalLen)))
				{
					result = new byte[RecLen + TotalLen];
					FDataBuffer.Read(result, 0, result.Length);
				}
			}
			return result;
		}
	}
	//--------------------------------------------------------------------------		
	} // WeldaLor
