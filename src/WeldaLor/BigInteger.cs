/*
 * Wraps System.Numerics.BigInteger behind a byte-array API. The byte constructor reads unsigned
 * big-endian data and getBytes writes it back the same way. The arithmetic, bit-slicing and
 * modular helpers each return a new instance, and the value is only ever assigned in a
 * constructor.
 */
using System;

namespace WeldaLor
{
	/// <summary>
	/// 非負大整數。位元陣列為無號 big-endian，運算交由 System.Numerics.BigInteger。
	/// </summary>
	public class BigInteger
	{
		private System.Numerics.BigInteger FValue;

		private BigInteger(System.Numerics.BigInteger value)
		{
			FValue = value;
		}

		public BigInteger(long value)
		{
			FValue = value;
		}

		/// <summary>
		/// For example, {0x80} becomes {0x80, 0x00} and reads as 128 rather than -128; an empty
		/// array yields zero.
		/// </summary>
		public BigInteger(byte[] data)
		{
			// 反轉為 little-endian 並補一個 0 位元組，使最高位元不被當成正負號
			byte[] temp = new byte[data.Length + 1];
			for (int i = 0; i < data.Length; i++)
				temp[i] = data[data.Length - 1 - i];
			FValue = new System.Numerics.BigInteger(temp);
		}

		public static implicit operator BigInteger(long value)
		{
			return new BigInteger(value);
		}

		public int bitCount()
		{
			int count = 0;
			// Counts halvings until the value reaches zero, so 5 (binary 101) gives 3, and zero or
			// a negative value gives 0.
			for (System.Numerics.BigInteger v = FValue; v > 0; v >>= 1)
				count++;
			return count;
		}

		// 由最高位元起算第 start 位開始取 length 個位元，start 之前的位置視為 0
		public BigInteger extract(int start, int length)
		{
			// For example, 11 (binary 1011, 4 bits) with start 1 and length 2 shifts right by 1 to
			// 101 and masks to 01, giving 1. For the value 1 with start 0 and length 3 the shift
			// is -2, so the value moves left to 100 and the result is 4.
			int shift = bitCount() - start - length;
			System.Numerics.BigInteger v = shift >= 0 ? FValue >> shift : FValue << -shift;
			return new BigInteger(v & ((System.Numerics.BigInteger.One << length) - 1));
		}

		public BigInteger modPow(BigInteger exp, BigInteger n)
		{
			// Relies on System.Numerics.BigInteger.ModPow, which throws on a zero modulus or a
			// negative exponent.
			return new BigInteger(System.Numerics.BigInteger.ModPow(FValue, exp.FValue, n.FValue));
		}

		public BigInteger modInverse(BigInteger modulus)
		{
			// Uses the extended Euclidean algorithm, keeping only the coefficient of this value.
			// For example, 3 mod 7 ends with r0 = 1 and t0 = -2, which becomes 5, and 3 * 5 = 15
			// is 1 mod 7. A zero modulus throws DivideByZeroException at the first %.
			System.Numerics.BigInteger r0 = modulus.FValue, r1 = FValue % modulus.FValue, t0 = 0, t1 = 1;
			while (r1 != 0)
			{
				System.Numerics.BigInteger q = r0 / r1, t = t0 - q * t1, r = r0 - q * r1;
				t0 = t1; t1 = t;
				r0 = r1; r1 = r;
			}
			if (r0 != 1)
				throw new ArithmeticException("No inverse");
			return new BigInteger(t0 < 0 ? t0 + modulus.FValue : t0);
		}

		public byte[] getBytes()
		{
			// ToByteArray gives little-endian two's complement. The loop drops the high zero bytes
			// but keeps at least one, then reverses the order, so 128 gives {0x80} and zero gives
			// {0}. Leading zero bytes that were passed to the byte constructor are therefore not
			// restored.
			byte[] temp = FValue.ToByteArray();
			int len = temp.Length;
			while (len > 1 && temp[len - 1] == 0)
				len--;
			byte[] result = new byte[len];
			for (int i = 0; i < len; i++)
				result[i] = temp[len - 1 - i];
			return result;
		}

		public static BigInteger operator <<(BigInteger a, int shift) { return new BigInteger(a.FValue << shift); }
		public static BigInteger operator |(BigInteger a, BigInteger b) { return new BigInteger(a.FValue | b.FValue); }
		public static BigInteger operator &(BigInteger a, BigInteger b) { return new BigInteger(a.FValue & b.FValue); }
		public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.FValue * b.FValue); }
		public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.FValue + b.FValue); }
		public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.FValue - b.FValue); }
		public static BigInteger operator %(BigInteger a, BigInteger b) { return new BigInteger(a.FValue % b.FValue); }
		public static bool operator ==(BigInteger a, BigInteger b) { return a.FValue == b.FValue; }
		public static bool operator !=(BigInteger a, BigInteger b) { return a.FValue != b.FValue; }

		public override bool Equals(object obj)
		{
			return obj is BigInteger && ((BigInteger)obj).FValue == FValue;
		}

		public override int GetHashCode()
		{
			return FValue.GetHashCode();
		}
	}
}
