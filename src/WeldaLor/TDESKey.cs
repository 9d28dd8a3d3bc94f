/*
 * Encrypts and decrypts with DES in ECB mode with no padding, turning a long into the 8-byte key;
 * makeLong builds such longs from byte arrays.
 */
using System;
using System.Security.Cryptography;

namespace WeldaLor
{
	/// <summary>
	/// DES 加解密 (ECB，不補齊)。資料長度須為 8 的倍數，金鑰為 long 的 8 個位元組 (big-endian)。
	/// </summary>
	public class TDESKey
	{
		public byte[] EncryptStr(byte[] data, long key)
		{
			// With no padding, TransformFinalBlock throws CryptographicException when the data
			// length is not a multiple of 8.
			using (DES des = CreateDES(key))
				return des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
		}

		public byte[] DecryptStr(byte[] data, long key)
		{
			using (DES des = CreateDES(key))
				return des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
		}

		// 以 big-endian 讀取 count 個位元組，不足 8 個時與前面補 0 的結果相同
		public static long makeLong(byte[] buffer, int offset, int count)
		{
			long result = 0;
			// For example, {0x01, 0x02} with count 2 gives 0x0102 = 258; with count 8, a first
			// byte of 0x80 or more gives a negative long.
			for (int i = 0; i < count; i++)
				result = (result << 8) | buffer[offset + i];
			return result;
		}

		private static DES CreateDES(long key)
		{
			byte[] keyBytes = new byte[8];
			// Writes the most significant byte first, so 0x0102030405060708 becomes {1, 2, ...,
			// 8}. Assigning a known weak DES key to Key throws CryptographicException.
			for (int i = 0; i < 8; i++)
				keyBytes[i] = (byte)(key >> (56 - 8 * i));
			DES des = DES.Create();
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			des.Key = keyBytes;
			return des;
		}
	}
}
